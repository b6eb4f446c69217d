/*
 * A Quartz-scheduled job that trims the run history of one folder notification according to its
 * retention setting. It loads the item by the id in the job parameters. It then keeps either the
 * runs newer than a day cutoff or the newest N runs by start time. Only when something was dropped
 * does it save the item through the service and record an info activity with the removed count.
 * Errors while trimming, saving or logging the activity are logged and recorded as an error
 * activity instead of being thrown. A failure in the initial Get is not caught here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Models.Activity;
using DalmeLio.Models.FolderNotification;
using DalmeLio.Requests.Services;
using DalmeLio.BackupSync.FolderNotifications.Services;
using Quartz;
using Serilog;

namespace DalmeLio.BackupSync.FolderNotifications.Jobs;

public class FolderNotificationRetentionCleaningJob : BaseScheduledJob<FolderNotificationRetentionCleaningParameters>
{
    private readonly IFolderNotificationService _folderNotificationService;
    private readonly IActivityRequestsService _activityRequestsService;
    private readonly ILogger _logger;

    public FolderNotificationRetentionCleaningJob(IFolderNotificationService folderNotificationService, IActivityRequestsService activityRequestsService, ILogger logger)
    {
        _folderNotificationService = folderNotificationService;
        _activityRequestsService = activityRequestsService;
        _logger = logger;
    }

    protected override async Task Execute(FolderNotificationRetentionCleaningParameters data, IJobExecutionContext context)
    {
        var folderNotification = await _folderNotificationService.Get(data.FolderNotificationId);

        // A missing item, a null run list or disabled retention ends the job with no change and no
        // activity entry.
        if (folderNotification?.Runs == null || !folderNotification.IsRetentionEnabled)
        {
            return;
        }

        try
        {
            var totalCount = folderNotification.Runs.Count;

            // Any retention type other than Days falls through to keeping runs by count.
            var kept = folderNotification.RetentionType == FolderNotificationRetentionType.Days
                ? KeepByDays(folderNotification)
                : KeepByCount(folderNotification);

            // Example: 12 runs with 10 kept gives removed = 2. When nothing was dropped, the job
            // returns before saving.
            var removed = totalCount - kept.Count;

            if (removed <= 0)
            {
                return;
            }

            folderNotification.Runs = kept;

            // Null is passed as the old model, because only the runs list changed.
            await _folderNotificationService.Update(folderNotification, null);

            // The activity message includes the number of removed runs and is tied to this item's
            // id and name.
            await _activityRequestsService.Add(ActivitySource.FolderNotification, ActivitySeverity.Info, Loc.Get("Jobs.Log.RetentionRemovedRuns", removed), Loc.Get("Jobs.Log.Title.Retention"), folderNotification.Id, folderNotification.Name, null, null);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Retention cleanup failed for folder notification {Id}", folderNotification.Id);

            // Records the exception message for display and the full exception text as details.
            await _activityRequestsService.Add(ActivitySource.FolderNotification, ActivitySeverity.Error, e.Message, Loc.Get("Jobs.Log.Title.RetentionFailed"), folderNotification.Id, folderNotification.Name, null, e.ToString());
        }
    }

    /// <summary>Running entries are never removed.</summary>
    private static List<FolderNotificationRun> KeepByDays(FolderNotificationItem item)
    {
        // Math.Max forces at least one day, so an amount of 0 or less acts as 1. Example: 7 keeps
        // runs that started within the last 7 days, measured from now.
        var cutoff = DateTimeOffset.Now.AddDays(-Math.Max(1, item.RetentionDaysAmount));

        return item.Runs.Where(r => r.Status == FolderNotificationRunStatus.Running || r.StartTime >= cutoff).ToList();
    }

    private static List<FolderNotificationRun> KeepByCount(FolderNotificationItem item)
    {
        // At least one run is always kept. Example: an amount of 3 with 5 runs keeps the 3 with
        // the latest StartTime. Unlike KeepByDays, runs that are still running are not singled out
        // here.
        var toKeep = Math.Max(1, item.RetentionFolderNotificationsAmount);

        return item.Runs.OrderByDescending(r => r.StartTime).Take(toKeep).ToList();
    }
}
