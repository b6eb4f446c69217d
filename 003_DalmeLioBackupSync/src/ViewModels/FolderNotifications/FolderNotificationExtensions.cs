/*
 * Reads a folder notification's cached progress text from the cache service, under the key built
 * from the progress cache key and that item's Id.
 */
using DalmeLio.Core.Services;
using DalmeLio.Models.Constants;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications
{
    public static class FolderNotificationExtensions
    {
        public static string GetFolderNotificationProgress(this ICacheService cacheService, string folderNotificationId)
        {
            return cacheService.Get<string>(
                CachePrefix.GetKey(CacheKey.FolderNotificationProgress, folderNotificationId));
        }
    }
}
