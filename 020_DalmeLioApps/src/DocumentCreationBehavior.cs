namespace DalmeLio.Apps
{
    /// <summary>
    /// Where a document-creation app opens the new file: in its own storage account, on this PC, or
    /// in a storage account with limited editing.
    /// </summary>
    public enum DocumentCreationBehavior
    {
        OpenLocally,
        OpenWithStorage,
        OpenWithLimitedStorage
    }
}
