namespace DalmeLio.Transfers.GUI
{
    internal static class SpecialFolders
    {
        /// <summary>
        /// Prefix of the paths of items downloaded into an archive rather than a folder; such items
        /// have no source folder to open (like the "%DOWNLOADS%" marker of the transfer service).
        /// </summary>
        public const string ArchiveIdentifier = "%ARCHIVE%";
    }
}
