/*
 * Reads a backup's progress string from the cache, using the ProgressByBackup key combined with
 * the backup id.
 */
using DalmeLio.Core.Services;
using DalmeLio.Models.Constants;
using DalmeLio.Models.Backup;

namespace DalmeLio.BackupSync.ViewModels.Backup
{
    public static class BackupExtensions
    {
        public static string GetBackupProgress(this ICacheService cacheService, string backupId)
        {
            return cacheService.Get<string>(CachePrefix.GetKey(CacheKey.ProgressByBackup, backupId));
        }
    }
}
