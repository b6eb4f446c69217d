/*
 * Stores per-item progress text and per-job stop callbacks in the cache service, each under a key
 * built from a cache key kind plus the item's or job's id. SetJobStopAction registers a delegate
 * that StopJob later looks up and runs under the same key, and ClearJobStopAction drops it again.
 */
using System;
using DalmeLio.Core.Services;
using DalmeLio.Models.Backup;
using DalmeLio.Models.Constants;
using DalmeLio.Models.FolderNotification;
using DalmeLio.Models.ScheduledTransfer;

namespace DalmeLio.BackupSync.Extensions;

public static class CacheExtensions
{
    public static void SetProgress(this ICacheService cacheService, BackupItem item, string progressDescription)
    {
        cacheService.Set(CachePrefix.GetKey(CacheKey.BackupProgress, item.Id), progressDescription);
    }

    public static void SetScheduledTransferProgress(this ICacheService cacheService, ScheduledTransferItem item, string progressDescription)
    {
        cacheService.Set(CachePrefix.GetKey(CacheKey.ScheduledTransferProgress, item.Id), progressDescription);
    }

    /// <summary>
    /// SetJobStopAction, ClearJobStopAction and StopJob all build the key from JobStopAction and
    /// jobId, so they refer to one entry only when they are given the same jobId.
    /// </summary>
    public static void SetJobStopAction(this ICacheService cacheService, string jobId, Action stop)
    {
        cacheService.Set(CachePrefix.GetKey(CacheKey.JobStopAction, jobId), stop);
    }

    public static void ClearJobStopAction(this ICacheService cacheService, string jobId)
    {
        cacheService.Remove(CachePrefix.GetKey(CacheKey.JobStopAction, jobId));
    }

    public static void StopJob(this ICacheService cacheService, string jobId)
    {
        // The null-conditional call turns StopJob into a no-op when the lookup yields null, so
        // stopping a job that has no registered action does nothing.
        cacheService.Get<Action>(CachePrefix.GetKey(CacheKey.JobStopAction, jobId))?.Invoke();
    }

    public static void SetFolderNotificationProgress(this ICacheService cacheService, FolderNotificationItem item, string progressDescription)
    {
        cacheService.Set(CachePrefix.GetKey(CacheKey.FolderNotificationProgress, item.Id), progressDescription);
    }
}
