using DalmeLio.BackupSync.Backup.Services;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Models.Activity;
using DalmeLio.Models.Backup;
using DalmeLio.Requests.Services;
using Quartz;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalmeLio.BackupSync.Backup.Jobs
{
    /// <summary>
    /// Runs after every backup run (queued by BackupService.OnBackupEnded): removes the snapshot
    /// folders that fall outside the backup's retention, by age or by count, from the target
    /// folder. The runs stay in the history with their FolderName cleared, which marks their
    /// data as gone (no "view backup") and lets TrimRunHistory evict them later.
    /// </summary>
    public class RetentionCleaningJob : BaseScheduledJob<RetentionCleaningParameters>
    {
        private readonly IBackupService _backupService;
        private readonly IActivityRequestsService _activityRequestsService;
        private readonly ILogger _logger;

        public RetentionCleaningJob(IBackupService backupService, IActivityRequestsService activityRequestsService, ILogger logger)
        {
            _backupService = backupService;
            _activityRequestsService = activityRequestsService;
            _logger = logger;
        }

        protected override async Task Execute(RetentionCleaningParameters data, IJobExecutionContext context)
        {
            if (string.IsNullOrEmpty(data?.BackupId))
                return;

            // Same per-backup lock as BackupJob: cleaning waits for a running backup to finish and
            // a backup never starts while its old snapshots are being removed.
            using (await SingleLock.LockAsync(data.BackupId))
            {
                // Loaded inside the lock so the run list is the one the last run saved.
                var backup = await _backupService.Get(data.BackupId);

                // Nothing to do for a removed backup, a backup without runs or with retention off;
                // the job then ends without an activity entry.
                if (backup?.Runs == null || !backup.IsRetentionEnabled || backup.TargetFolder == null)
                    return;

                var expired = SelectExpiredRuns(backup, DateTimeOffset.Now);
                if (!expired.Any())
                    return;

                try
                {
                    var removedNames = await RemoveSnapshotFolders(backup, expired);

                    // Nothing changed (every removal failed): no save, no entry.
                    if (!removedNames.Any())
                        return;

                    await _backupService.Update(backup);

                    await _activityRequestsService.Add(ActivitySource.Backup, ActivitySeverity.Info,
                        Loc.Get("Jobs.Log.RetentionRemovedBackups", removedNames.Count, string.Join(", ", removedNames)),
                        Loc.Get("Jobs.Log.Title.Retention"), backup.Id, backup.Name, null, null);
                }
                catch (Exception e)
                {
                    // Failures are logged and recorded as an error activity, not rethrown; the next
                    // run's cleaning tries again.
                    _logger.Error(e, "Retention cleanup failed for backup {Id}", backup.Id);

                    await _activityRequestsService.Add(ActivitySource.Backup, ActivitySeverity.Error, e.Message,
                        Loc.Get("Jobs.Log.Title.RetentionFailed"), backup.Id, backup.Name, null, e.ToString());
                }
            }
        }

        /// <summary>
        /// Deletes the snapshot folder of each expired run from the target folder and clears the
        /// run's FolderName. A folder that is no longer on the target counts as removed. A folder
        /// whose deletion fails keeps its FolderName, so a later cleaning tries again. Returns the
        /// names of the removed folders.
        /// </summary>
        private async Task<List<string>> RemoveSnapshotFolders(BackupItem backup, List<BackupRun> expired)
        {
            var target = backup.TargetFolder;
            var account = AccountsProvider.Instance.Get(target.AccountId)
                ?? throw new Exception("The storage of the backup target is no longer available.");
            var mgr = ConnectionManagerProvider.GetConnectionManager(account);

            // One listing serves all runs; a failure here aborts the whole cleaning.
            var content = await mgr.GetFolderContent(target) ?? new List<FileEntryBase>();

            var removed = new List<string>();
            foreach (var run in expired)
            {
                var folder = content.FirstOrDefault(c => c.IsDirectory && c.Name == run.FolderName);
                try
                {
                    if (folder != null)
                        await mgr.Remove(folder);

                    removed.Add(run.FolderName);
                    run.FolderName = null;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Retention: removing backup folder {Folder} of backup {Id}", run.FolderName, backup.Id);
                }
            }

            return removed;
        }

        /// <summary>
        /// Picks the runs whose snapshot folder falls outside the retention. Only runs that still
        /// hold a folder and are not in progress are considered, and the newest successful
        /// snapshot is never picked, so retention can not leave a backup without any copy.
        /// <para>Days: snapshots started more than RetentionDaysAmount days (at least 1) before
        /// <paramref name="now"/>.</para>
        /// <para>Any other type (MaxBackups): the newest RetentionBackupsAmount (at least 1)
        /// successful snapshots are kept; older successful ones are picked, and so are leftovers
        /// of failed, stopped or interrupted runs older than the oldest kept snapshot.</para>
        /// The result is ordered newest first.
        /// </summary>
        public static List<BackupRun> SelectExpiredRuns(BackupItem backup, DateTimeOffset now)
        {
            if (backup?.Runs == null || !backup.IsRetentionEnabled)
                return new List<BackupRun>();

            var withData = backup.Runs
                .Where(r => r != null && !string.IsNullOrEmpty(r.FolderName) && !IsInProgress(r.Status))
                .OrderByDescending(r => r.StartTime)
                .ToList();

            var good = withData.Where(r => IsSuccessful(r.Status)).ToList();
            var newestGood = good.FirstOrDefault();

            if (backup.RetentionType == RetentionType.Days)
            {
                var cutoff = now.AddDays(-Math.Max(1, backup.RetentionDaysAmount));
                return withData.Where(r => r.StartTime < cutoff && r != newestGood).ToList();
            }

            var toKeep = Math.Max(1, backup.RetentionBackupsAmount);
            if (good.Count <= toKeep)
                return new List<BackupRun>();

            var kept = good.Take(toKeep).ToList();
            var oldestKept = kept.Last().StartTime;

            return withData.Where(r => !kept.Contains(r) && (IsSuccessful(r.Status) || r.StartTime < oldestKept)).ToList();
        }

        private static bool IsInProgress(BackupRunStatus status)
        {
            return status == BackupRunStatus.Wip || status == BackupRunStatus.InProgress;
        }

        /// <summary>
        /// A run whose folder holds a complete snapshot (renamed without "_part").
        /// </summary>
        private static bool IsSuccessful(BackupRunStatus status)
        {
            return status == BackupRunStatus.Success || status == BackupRunStatus.CompletedWithErrors || status == BackupRunStatus.Warning;
        }
    }
}
