namespace DalmeLio.Models.Constants
{
    /// <summary>
    /// Categories of values kept in the in-memory cache; CachePrefix.GetKey joins one with the item id
    /// to form the cache key, so the same id in two categories gives two entries.
    /// </summary>
    public enum CacheKey
    {
        /// <summary>Progress text of a running backup, by backup id.</summary>
        BackupProgress = 0,
        /// <summary>Progress text of a running scheduled transfer, by transfer id.</summary>
        ScheduledTransferProgress = 1,
        /// <summary>Progress text of a running folder check, by folder watch id.</summary>
        FolderNotificationProgress = 2,
        /// <summary>The action that stops a running job, by job id.</summary>
        JobStopAction = 3,
        /// <summary>When an account's free space was last refreshed, by account id.</summary>
        FreeQuotaUpdatedTime = 4,
        // Other names callers use for the same categories.
        ProgressByBackup = BackupProgress,
        ScheduledTransferId = ScheduledTransferProgress,
        AccountFreeSpace = FreeQuotaUpdatedTime
    }
}
