/*
 * Reads a scheduled transfer's progress string from the cache service, under a key built from the
 * scheduled-transfer-id key kind and the given id.
 */
using DalmeLio.Core.Services;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer
{
    public static class ScheduledTransferExtensions
    {
        public static string GetScheduledTransferProgress(this ICacheService cacheService, string scheduledTransferId)
        {
            return cacheService.Get<string>(DalmeLio.Models.Constants.CachePrefix.GetKey(DalmeLio.Models.Constants.CacheKey.ScheduledTransferId, scheduledTransferId));
        }
    }
}
