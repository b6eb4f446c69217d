namespace DalmeLio.Browser
{
    /// <summary>
    /// Ids of entries that stand for a whole file system of an account rather than a folder in it.
    /// </summary>
    public static class AccountFileSystemEntry
    {
        /// <summary>
        /// Id of the local account's root that holds the computer's drives (LocalPC's connection
        /// manager).
        /// </summary>
        public const string CommonDriveRootID = "[DESKTOP]";
    }
}
