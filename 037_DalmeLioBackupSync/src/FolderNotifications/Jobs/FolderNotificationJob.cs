/*
 * Runs one scheduled check of a watched folder. It loads the watcher item by id, takes a per-item
 * lock and lists the folder's current entries. It then compares them with the snapshot saved on
 * the item and, outside a cooldown, sends one alert over the item's channel. The item and the
 * current run object are held in fields shared by the private helpers, so OnStart must run before
 * any scan or logging that needs the run. OnEnd, called from finally, writes every change made to
 * the item back through the folder notification service. A first scan only stores a baseline;
 * later scans report differences.
 */
using DalmeLio.BackupSync.Extensions;
using DalmeLio.BackupSync.FolderNotifications.Services;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Models.Activity;
using DalmeLio.Models.FolderNotification;
using DalmeLio.Models.Notifications;
using DalmeLio.Requests.Extensions;
using DalmeLio.Requests.Services;
using Quartz;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalmeLio.BackupSync.FolderNotifications.Jobs
{
    /// <summary>
    /// Scheduled job whose working state lives in the two mutable fields below; Execute sets them
    /// and the private helpers read and modify them.
    /// </summary>
    public class FolderNotificationJob : BaseScheduledJob<FolderNotificationJobParameters>
    {
        private readonly IFolderNotificationService _folderNotificationService;
        private readonly ITriggerService _triggerService;
        private readonly IActivityRequestsService _activityRequestsService;
        private readonly INotificationRequestService _notificationRequestService;
        private readonly ICacheService _cacheService;
        private readonly ILogger _logger;
        /// <summary>
        /// Watcher item being processed; helpers change it in place and OnEnd persists it.
        /// </summary>
        private FolderNotificationItem _folderNotification;
        /// <summary>
        /// Run record created in OnStart and inserted into the item's Runs list, so edits to its
        /// status, summary and changes are saved along with the item.
        /// </summary>
        private FolderNotificationRun _folderNotificationRun;

        public FolderNotificationJob(IFolderNotificationService folderNotificationService, ITriggerService triggerService,
            IActivityRequestsService activityRequestsService, INotificationRequestService notificationRequestService, ICacheService cacheService, ILogger logger)
        {
            this._folderNotificationService = folderNotificationService;
            this._triggerService = triggerService;
            this._activityRequestsService = activityRequestsService;
            this._notificationRequestService = notificationRequestService;
            this._cacheService = cacheService;
            this._logger = logger;
        }

        /// <summary>
        /// Order matters: quick status checks without the lock, then lock, reload, OnStart (marks
        /// InProgress and saves), scan, diff, alert or hold. OnEnd sits in finally so the status
        /// returns to Idle even when the scan throws.
        /// </summary>
        protected override async Task Execute(FolderNotificationJobParameters data, IJobExecutionContext context)
        {
            this._folderNotification = await this._folderNotificationService.Get(data.FolderNotificationId);

            // A missing item ends the execution with no run and no activity entry.
            if (this._folderNotification == null) return;

            if (this._folderNotification.Status == FolderNotificationStatus.Paused)
                return;

            // At this point this execution has created no run, and Log passes the run id through a
            // null-conditional, so the skip entry may carry no run id.
            if (this._folderNotification.Status == FolderNotificationStatus.InProgress)
            {
                this.Log(ActivitySeverity.Info, Loc.Get("Jobs.Log.SkippedScan"), Loc.Get("Jobs.Log.Title.Skipped"));
                return;
            }

            // The lock is keyed by the item id, so executions for the same watcher wait for one
            // another. Two executions can both pass the unlocked status check above, which is why
            // the item is read again inside.
            using (await SingleLock.LockAsync(this._folderNotification.Id))
            {
                // Reload under the lock so a run that waited sees the state saved by the previous one.
                this._folderNotification = await this._folderNotificationService.Get(data.FolderNotificationId);
                // The predecessor's OnEnd runs inside its lock and sets the item back to Idle, so
                // after reloading only Paused needs checking.
                if (this._folderNotification == null || this._folderNotification.Status == FolderNotificationStatus.Paused)
                    return;

                try
                {
                    await this.OnStart();

                    // first ever scan of this watcher: establish the baseline, report nothing
                    bool isBaseline = this._folderNotification.Snapshot == null;

                    // ScanFolder may replace MonitoredFolder on the item when the folder had to be
                    // found again through its parent.
                    var current = await this.ScanFolder();

                    // Only a null snapshot counts as baseline; an empty saved list is not null and
                    // is diffed normally.
                    var changes = isBaseline
                        ? new List<FolderNotificationChange>()
                        : FolderNotificationDiff.DetectChanges(this._folderNotification.Snapshot, current, this._folderNotification.WatchedEvents);

                    if (isBaseline)
                    {
                        // Example: a folder holding 7 entries gives "Baseline captured — 7
                        // item(s)." and sends no alert.
                        this._folderNotificationRun.Summary = $"Baseline captured — {current.Count} item(s).";
                        this.Log(ActivitySeverity.Info, this._folderNotificationRun.Summary, Loc.Get("Jobs.Log.Title.Baseline"));
                        this.AdvanceSnapshot(current);
                    }
                    else if (changes.Any())
                    {
                        this._folderNotificationRun.Changes = changes;

                        // Example: with AlertCooldownMinutes = 30 and the last alert 12 minutes
                        // ago, the alert is held. The snapshot is not advanced on this path, so
                        // later scans still compare against the older snapshot and find these
                        // changes again once the cooldown has passed.
                        if (this.IsInCooldown())
                        {
                            // changes are recorded on the run for the activity/log view, but no alert is dispatched
                            this._folderNotificationRun.Summary = $"{FolderNotificationDiff.BuildSummary(changes)} — alert held back (cooldown).";
                            this.Log(ActivitySeverity.Info, this._folderNotificationRun.Summary, Loc.Get("Jobs.Log.Title.Cooldown"));
                        }
                        else
                        {
                            this._folderNotificationRun.Summary = FolderNotificationDiff.BuildSummary(changes);

                            // If Dispatch throws, the catch records an error and neither
                            // LastAlertTime nor the snapshot moves, so the same changes are found
                            // on the next run.
                            await this.Dispatch(changes);

                            // Starts the window that IsInCooldown checks on later runs.
                            this._folderNotification.LastAlertTime = DateTimeOffset.Now;

                            this.Log(ActivitySeverity.Info, this._folderNotificationRun.Summary, Loc.Get("Jobs.Log.Title.ChangesDetected"));
                            this.AdvanceSnapshot(current);
                        }
                    }
                    else
                    {
                        this._folderNotificationRun.Summary = "No changes detected.";
                        this.Log(ActivitySeverity.Info, this._folderNotificationRun.Summary, Loc.Get("Jobs.Log.Title.NoChanges"));
                        this.AdvanceSnapshot(current);
                    }

                    this._folderNotificationRun.Status = FolderNotificationRunStatus.Success;
                }
                catch (Exception ex)
                {
                    // On any failure the snapshot stays unchanged, so the next successful scan
                    // diffs against the last good state. The message goes to both the activity log
                    // and Serilog.
                    this._folderNotificationRun.Status = FolderNotificationRunStatus.Error;
                    this._folderNotificationRun.ErrorMsg = ex.Message;
                    this._folderNotificationRun.Summary = "Scan failed.";

                    this.Log(ActivitySeverity.Error, ex.Message, Loc.Get("Jobs.Log.Title.ScanFailed"));
                    this._logger.Error(ex, "Folder Notification error {0}, Id={1}", this._folderNotification.Name, this._folderNotification.Id);
                }
                finally
                {
                    // Runs after success and failure alike, saving the item as Idle with the run's
                    // end time. OnStart creates the run before its first await, so
                    // _folderNotificationRun is set by the time this runs.
                    await this.OnEnd();
                }
            }
        }

        /// <summary>
        /// Replaces the stored snapshot with the latest listing. It is called on the baseline,
        /// alert and no-change paths but not on cooldown or error, so held changes stay detectable.
        /// </summary>
        private void AdvanceSnapshot(List<FolderEntrySnapshot> current)
        {
            this._folderNotification.Snapshot = current;
            this._folderNotification.LastSnapshotTime = DateTimeOffset.Now;
        }
        private bool IsInCooldown()
        {
            // A cooldown of zero or less, or no alert ever sent, means nothing is held.
            if (this._folderNotification.AlertCooldownMinutes <= 0 || !this._folderNotification.LastAlertTime.HasValue)
                return false;

            // Compares fractional minutes: 29.9 minutes after the last alert with a 30-minute
            // cooldown is still held, while 30.0 is not.
            return (DateTimeOffset.Now - this._folderNotification.LastAlertTime.Value).TotalMinutes
                   < this._folderNotification.AlertCooldownMinutes;
        }
        /// <summary>
        /// Lists the monitored folder through the connection manager for its storage account. Each
        /// entry is reduced to name, directory flag, size and last modification, the only fields
        /// kept in the snapshot.
        /// </summary>
        private async Task<List<FolderEntrySnapshot>> ScanFolder()
        {
            this.ReportProgress("Checking folder…");

            // A missing folder setting or a removed account throws, which Execute records as a
            // failed run.
            FileEntryBase monitoredFolder = this._folderNotification.MonitoredFolder
                ?? throw new Exception("No monitored folder is configured.");

            var account = DalmeLio.Core.Base.AccountsProvider.Instance.Get(monitoredFolder.AccountId)
                ?? throw new Exception("The storage of the monitored folder is no longer available.");

            var mgr = ConnectionManagerProvider.GetConnectionManager(account);

            List<FileEntryBase> content;

            try
            {
                content = await mgr.GetFolderContent(monitoredFolder);
            }
            catch (Exception ex)
            {
                // If the first listing fails, the folder is looked up again by name among the
                // entries of its saved parent. Without a parent the original exception is rethrown
                // with its stack trace.
                this._logger.Error(ex, "Folder notification scan (1)");

                if (this._folderNotification.MonitoredFolderParent == null)
                    throw;

                var parentContent = await mgr.GetFolderContent(this._folderNotification.MonitoredFolderParent);
                // Uses case-sensitive ordinal string equality and takes the first matching
                // directory.
                var monitoredFolderFromParent = parentContent
                    .FirstOrDefault(c => c.IsDirectory && c.Name == monitoredFolder.Name);

                if (monitoredFolderFromParent == null)
                    throw new Exception("The monitored folder could not be found.");

                // The refreshed entry replaces MonitoredFolder and is saved by OnEnd, so later
                // scans start from it. A failure of this second listing is not caught here and
                // fails the run.
                this._folderNotification.MonitoredFolder = monitoredFolderFromParent;
                content = await mgr.GetFolderContent(monitoredFolderFromParent);
            }

            return content.Select(c => new FolderEntrySnapshot()
            {
                Name = c.Name,
                IsDirectory = c.IsDirectory,
                Size = c.Size,
                LastModification = c.LastModification
            }).ToList();
        }
        /// <summary>
        /// Builds one message from the summary plus at most ten change lines and sends it over the
        /// item's channel. For Email without a recipient only a warning is logged and nothing is
        /// sent, yet Execute still sets LastAlertTime and advances the snapshot afterwards.
        /// </summary>
        private async Task Dispatch(List<FolderNotificationChange> changes)
        {
            string title = $"Folder watcher \"{this._folderNotification.Name}\"";

            var sb = new System.Text.StringBuilder();
            sb.AppendLine(FolderNotificationDiff.BuildSummary(changes));

            // Example: a Created change for "a.txt" with Detail "12 KB" becomes "• Added: a.txt
            // (12 KB)"; an empty Detail drops the parentheses.
            foreach (var change in changes.Take(10))
                sb.AppendLine($"• {DescribeEvent(change.EventType)}: {change.EntryName}{(string.IsNullOrEmpty(change.Detail) ? "" : $" ({change.Detail})")}");

            // With 13 changes, ten are listed and "…and 3 more." is appended.
            if (changes.Count > 10)
                sb.AppendLine(string.Format("…and {0} more.", changes.Count - 10));

            // Trim drops the newline left by the last AppendLine.
            var content = sb.ToString().Trim();

            switch (this._folderNotification.Channel)
            {
                case FolderNotificationChannelType.Email:
                    if (string.IsNullOrWhiteSpace(this._folderNotification.EmailRecipient))
                        this.Log(ActivitySeverity.Warn, Loc.Get("Jobs.Log.NoEmailRecipient"), Loc.Get("Jobs.Log.Title.NoRecipient"));
                    else
                        await this._notificationRequestService.SendEmail(title, content,
                            new List<EmailRecipientEntry>() { new EmailRecipientEntry() { Email = this._folderNotification.EmailRecipient, IsValid = true } });
                    break;
                case FolderNotificationChannelType.Telegram:
                    await this._notificationRequestService.SendTelegramMessage($"{title}\n\n{content}");
                    break;
                // Bell is also the fallback for any channel value not listed above.
                case FolderNotificationChannelType.Bell:
                default:
                    await this._triggerService.SendBellNotification(NotificationType.Info, title, content);
                    break;
            }
        }
        /// <summary>
        /// Maps event types to the words used in alert lines; unlisted values read "Changed".
        /// </summary>
        private static string DescribeEvent(FolderNotificationEventType type)
        {
            switch (type)
            {
                case FolderNotificationEventType.Created: return "Added";
                case FolderNotificationEventType.Deleted: return "Removed";
                case FolderNotificationEventType.Modified: return "Modified";
                default: return "Changed";
            }
        }
        /// <summary>
        /// Marks the item InProgress and saves it before scanning, so another execution reaching
        /// the unlocked status check in Execute skips instead of queuing.
        /// </summary>
        private async Task OnStart()
        {
            this._folderNotification.Status = FolderNotificationStatus.InProgress;

            this._folderNotificationRun = new FolderNotificationRun()
            {
                Id = Guid.NewGuid().ToString(),
                Status = FolderNotificationRunStatus.InProgress,
                StartTime = DateTime.Now,
                Changes = new List<FolderNotificationChange>()
            };
            if (this._folderNotification.Runs == null)
                this._folderNotification.Runs = new List<FolderNotificationRun>();
            // Inserting at index 0 puts each new run ahead of older ones.
            this._folderNotification.Runs.Insert(0, this._folderNotificationRun);

            await this._folderNotificationService.Update(this._folderNotification);

            this.Log(ActivitySeverity.Info, Loc.Get("Jobs.Log.ScanStarted"), Loc.Get("Jobs.Log.Title.Started"));
        }
        private async Task OnEnd()
        {
            this._folderNotification.Status = FolderNotificationStatus.Idle;

            this._folderNotificationRun.EndTime = DateTime.Now;

            // An empty description clears the progress shown for this watcher.
            this.ReportProgress("");

            await this._folderNotificationService.Update(this._folderNotification);

            this._triggerService.SendFolderNotificationEnded(this._folderNotification, this._folderNotificationRun);
        }
        /// <summary>
        /// Sends the text as a live update and also stores it in the cache.
        /// </summary>
        private void ReportProgress(string description)
        {
            this._triggerService.SendFolderNotificationProgressUpdate(this._folderNotification, description);

            this._cacheService.SetFolderNotificationProgress(this._folderNotification, description);
        }
        /// <summary>
        /// Each activity entry carries the item id and name, plus the current run id when a run
        /// exists, tying entries to a run.
        /// </summary>
        private void Log(ActivitySeverity severity, string content, string title = null, string detail = null)
        {
            this._activityRequestsService.Add(ActivitySource.FolderNotification, severity, content, title,
                this._folderNotification.Id, this._folderNotification.Name, this._folderNotificationRun?.Id, detail);
        }
    }

    /// <summary>
    /// Job parameters carrying only the id of the watcher item to load; the service sets JobId to
    /// "FolderNotification_{id}" for schedules and "FolderNotification_{id}_manual" for manual
    /// runs.
    /// </summary>
    public class FolderNotificationJobParameters:BaseScheduledJobParameters
    {
        public string FolderNotificationId { get; set; }
    }
}
