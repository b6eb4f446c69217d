/*
 * Stores folder watcher items and keeps their scheduled jobs in step with them. Add, Update and
 * Remove change storage, create, replace or delete the periodic job, and raise trigger
 * notifications. Run starts a one-off job under a separate id. Init repairs items found
 * InProgress, applies each periodic item's missed-run policy and schedules it again. Scheduled
 * jobs are found by the id "FolderNotification_{id}", which GetJobParameters and EnsureJobDeleted
 * must agree on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Services;
using DalmeLio.Core.Services.Storage;
using DalmeLio.BackupSync.Extensions;
using DalmeLio.BackupSync.FolderNotifications.Jobs;
using DalmeLio.BackupSync.FolderNotifications.Services;
using DalmeLio.Core.Misc;
using DalmeLio.Models.FolderNotification;
using Quartz;
using Serilog;

namespace DalmeLio.BackupSync.FolderNotifications.Services.Implementation
{
    public class FolderNotificationService:IFolderNotificationService
    {
        private readonly IStorageService _storageService;
        private readonly ILogger _logger;
        private readonly ISchedulerService _schedulerService;
        private readonly ITriggerService _triggerService;

        public FolderNotificationService(IStorageService storageService,ILogger logger,ISchedulerService schedulerService,ITriggerService triggerService)
        {
            this._storageService = storageService;
            this._logger = logger;
            this._schedulerService = schedulerService;
            this._triggerService = triggerService;
        }

        /// <summary>
        /// The id is assigned before Schedule because the job parameters embed it. A periodic item
        /// is scheduled before it is stored, and runImmediately starts a manual run in addition to
        /// any schedule.
        /// </summary>
        public async Task<string> Add(FolderNotificationItem folderNotification, bool runImmediately)
        {
            folderNotification.Id = Guid.NewGuid().ToString();
            folderNotification.Added = DateTime.Now;

            if (folderNotification.LaunchType == FolderNotificationLaunchType.Periodic)
                await this.Schedule(folderNotification);

            this._storageService.AddFolderNotification(folderNotification);

            this._triggerService.SendFolderNotificationAdded(folderNotification);

            if (runImmediately)
                await this.Run(folderNotification.Id);

            return folderNotification.Id;
        }
        /// <summary>
        /// Deletes the scheduled job before removing the item; a job whose id ends in "_manual" is
        /// not looked up here.
        /// </summary>
        public async Task Remove(string id)
        {
            var folderNotification = this._storageService.GetFolderNotification(id);

            await this.EnsureJobDeleted(folderNotification);
            this._storageService.RemoveFolderNotification(id);

            this._triggerService.SendFolderNotificationRemoved(id);
        }
        /// <summary>
        /// Storage is written first. Without previousModel only the save and the notification
        /// happen. With it, cancellation takes precedence over rescheduling, and a reschedule
        /// deletes the old job first because the new one uses the same id.
        /// </summary>
        public async Task Update(FolderNotificationItem model,FolderNotificationItem previousModel = null)
        {
            this._storageService.UpdateFolderNotification(model);

            if (previousModel != null)
            {
                if (FolderNotificationHelper.IsJobCancellationRequired(model, previousModel))
                {
                    await this.EnsureJobDeleted(model);
                }
                else if (FolderNotificationHelper.IsJobRescheduleRequired(model, previousModel))
                {
                    await this.EnsureJobDeleted(model);
                    await this.Schedule(model);
                }
            }

            await this._triggerService.SendFolderNotificationUpdated(model);
        }
        public Task<List<FolderNotificationItem>> GetAll()
        {
            return Task.FromResult(this._storageService.GetFolderNotifications());
        }
        /// <summary>
        /// Removes every watcher whose monitored folder belongs to the given storage account,
        /// iterating a copy because Remove changes storage during the loop.
        /// </summary>
        public async Task EnsureDeleted(int storageId)
        {
            var folderNotifications = this._storageService.GetFolderNotifications();

            foreach (var item in folderNotifications.ToList())
            {
                if (item.MonitoredFolder?.AccountId == storageId)
                    await this.Remove(item.Id);
            }
        }
        /// <summary>
        /// Starts a one-off retention cleaning job after a run ends, only when retention is
        /// enabled; the random suffix varies the job id between cleanings of the same watcher.
        /// </summary>
        public async Task OnFolderNotificationEnded(FolderNotificationItem folderNotification, FolderNotificationRun run)
        {
            if (!folderNotification.IsRetentionEnabled) return;

            var parameters = new FolderNotificationRetentionCleaningParameters()
            {
                FolderNotificationId = folderNotification.Id,
                JobId = $"Retention_{folderNotification.Id}_{CommonHelper.RandomInt(1000)}"
            };
            await this._schedulerService.RunJob(typeof(FolderNotificationRetentionCleaningJob), parameters);
        }
        /// <summary>
        /// An item stored as InProgress has its latest in-progress run marked Cancelled, is set
        /// back to Idle and is saved. Periodic items that are not paused are then checked for
        /// missed runs and scheduled again.
        /// </summary>
        public async Task Init()
        {
            var folderNotifications = await this.GetAll();
            var missedRunsFolderNotifications = new List<FolderNotificationItem>();

            foreach (var folderNotification in folderNotifications)
            {
                if (folderNotification.Status == FolderNotificationStatus.InProgress)
                {
                    var run = FolderNotificationHelper.GetLatestInProgressRun(folderNotification);

                    if (run != null)
                        run.Status = FolderNotificationRunStatus.Cancelled;

                    folderNotification.Status = FolderNotificationStatus.Idle;
                    await this.Update(folderNotification);
                }

                if (folderNotification.LaunchType == FolderNotificationLaunchType.Periodic
                    && folderNotification.Status != FolderNotificationStatus.Paused)
                {
                    if (this.CheckMissedRuns(folderNotification) > 0)
                    {
                        // RunImmediately starts a manual run, Alert collects the item for one
                        // combined notification after the loop, and any other policy only records
                        // the time. Saving LastMissedRunFound makes the next check count from now,
                        // so the same missed slots are not reported twice.
                        if (folderNotification.MissedRunPolicy == FolderNotificationMissedRunPolicyType.RunImmediately)
                            this.Run(folderNotification.Id);
                        else if (folderNotification.MissedRunPolicy == FolderNotificationMissedRunPolicyType.Alert)
                            missedRunsFolderNotifications.Add(folderNotification);

                        folderNotification.LastMissedRunFound = DateTime.Now;
                        this._storageService.UpdateFolderNotification(folderNotification);
                    }

                    if (folderNotification.ScheduleType == FolderNotificationScheduleType.Every)
                    {
                        // For interval schedules, the start time is moved to the next interval
                        // launch computed from the current UTC time and the stored start time,
                        // then converted to local time before the job is created.
                        var startingTime= FolderNotificationHelper.CalculateNextIntervalLaunch(DateTime.UtcNow, folderNotification.ScheduleEvery,
                            folderNotification.ScheduleEveryStartingTime).ToLocalTime();
                        folderNotification.ScheduleEveryStartingTime = startingTime;
                    }

                    await this.Schedule(folderNotification);
                }
            }

            if (missedRunsFolderNotifications.Any())
                this._triggerService.SendMissedFolderNotificationRuns(missedRunsFolderNotifications);
        }
        public async Task Run(string folderNotificationId)
        {
            FolderNotificationItem folderNotification = this._storageService.GetFolderNotification(folderNotificationId);

            var parameters = new FolderNotificationJobParameters()
            {
                FolderNotificationId = folderNotification.Id,
                JobId = $"FolderNotification_{folderNotification.Id}_manual"
            };

            await this._schedulerService.RunJob(typeof(FolderNotificationJob), parameters);
        }
        public Task<int> GetActiveCount()
        {
            var folderNotifications = this._storageService.GetFolderNotifications();
            // Counts items whose status is InProgress.
            return Task.FromResult(folderNotifications.Count(c => c.Status == FolderNotificationStatus.InProgress));
        }
        public async Task RemoveRun(FolderNotificationItem folderNotification,FolderNotificationRun run)
        {
            // A null Runs list removes nothing; Update gets no previousModel, so the schedule is
            // left unchanged.
            folderNotification.Runs?.Remove(run);
            await this.Update(folderNotification);
        }
        public Task<FolderNotificationItem> Get(string folderNotificationId)
        {
            return Task.FromResult(this._storageService.GetFolderNotification(folderNotificationId));
        }
        public async Task<bool> HasScheduledFolderNotifications()
        {
            var folderNotifications = await this.GetAll();
            // True when at least one item is periodic and not paused.
            return folderNotifications.Any(c => c.Status != FolderNotificationStatus.Paused
                                           && c.LaunchType == FolderNotificationLaunchType.Periodic);
        }

        private async Task Schedule(FolderNotificationItem folderNotificationItem)
        {
            // Manual items are never scheduled; periodic ones get their parameters from
            // GetJobParameters.
            if (folderNotificationItem.LaunchType != FolderNotificationLaunchType.Periodic)
                return;

            var parameters = this.GetJobParameters(folderNotificationItem);

            await this._schedulerService.ScheduleJob(typeof(FolderNotificationJob), parameters);
        }
        /// <summary>
        /// Counts missed runs since the later of LastMissedRunFound and the latest run's start.
        /// Example: found at 10:00 with the last run at 09:00 gives 10:00; with only one known that
        /// one is used, and with neither it is null. The helper also receives the item's Added
        /// time.
        /// </summary>
        private int CheckMissedRuns(FolderNotificationItem folderNotificationItem)
        {
            var trigger = this._schedulerService.GetTrigger(this.GetJobParameters(folderNotificationItem));

            DateTimeOffset? lastFound = folderNotificationItem.LastMissedRunFound;
            DateTimeOffset? lastRun = FolderNotificationHelper.GetLatestRun(folderNotificationItem)?.StartTime;

            DateTimeOffset? latestTime =
                lastFound.HasValue && lastRun.HasValue
                    ? (lastFound > lastRun ? lastFound : lastRun)
                    : lastFound ?? lastRun;

            return FolderNotificationHelper.CheckMissedRuns(trigger, folderNotificationItem.Added, latestTime);
        }
        /// <summary>
        /// Interval schedules pass seconds and a start time; any other schedule type passes a cron
        /// expression from the helper. The JobId format must match the one EnsureJobDeleted
        /// searches for.
        /// </summary>
        private BaseScheduledJobParameters GetJobParameters(FolderNotificationItem folderNotificationItem)
        {
            var parameters = new FolderNotificationJobParameters()
            {
                FolderNotificationId = folderNotificationItem.Id,
                JobId = $"FolderNotification_{folderNotificationItem.Id}",
            };

            if (folderNotificationItem.ScheduleType == FolderNotificationScheduleType.Every)
            {
                parameters.IntervalInSeconds = FolderNotificationHelper.GetIntervalInSeconds(folderNotificationItem);
                parameters.StartTime = folderNotificationItem.ScheduleEveryStartingTime;
            }
            else
            {
                parameters.CronExpression = FolderNotificationHelper.GetCronExpression(folderNotificationItem);
            }

            return parameters;
        }
        /// <summary>
        /// Looks the job up by the scheduled-job id and deletes it only if found, so calling it for
        /// an item without a job does nothing.
        /// </summary>
        private async Task EnsureJobDeleted(FolderNotificationItem folderNotification)
        {
            var job = (await this._schedulerService.GetJobs()).FirstOrDefault(c => c.Id == $"FolderNotification_{folderNotification.Id}");

            if (job != null)
                await this._schedulerService.DeleteJob(job.Id);
        }
    }
}
