/*
 * Keeps stored scheduled transfers and the scheduler's jobs in step. Add, Update and Remove write
 * through the storage service, then create or delete the job whose id is 'ScheduledTransfer_' plus
 * the item id, and announce the change through the trigger service. Init runs at startup to repair
 * runs cut short by a shutdown, detect runs missed while the app was closed, and reschedule active
 * items. Manual runs use a separate '_manual' job id, and OnScheduledTransferEnded turns a
 * finished run into a notification.
 */
using DalmeLio.BackupSync.Extensions;
using DalmeLio.BackupSync.ScheduledTransfer.Jobs;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Core.Services.Storage;
using DalmeLio.Models.ScheduledTransfer;
using DalmeLio.Requests.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalmeLio.BackupSync.ScheduledTransfer.Services.Implementation
{
    public class ScheduledTransferService : IScheduledTransferService
    {
        private readonly IStorageService _storageService;
        private readonly ILogger _logger;        
        private readonly ISchedulerService _schedulerService;
        private readonly ITriggerService _triggerService;
        private readonly ISettingsService _settingsService;
        private readonly INotificationRequestService _notificationRequestService;
        private readonly ICacheService _cacheService;

        public ScheduledTransferService(
            IStorageService storageService,
            ILogger logger,
            ISchedulerService schedulerService,
            ITriggerService triggerService,
            ISettingsService settingsService,
            INotificationRequestService notificationRequestService,
            ICacheService cacheService)
        {
            _storageService = storageService;
            _logger = logger;
            _schedulerService = schedulerService;
            _triggerService = triggerService;
            _settingsService = settingsService;
            _notificationRequestService = notificationRequestService;
            _cacheService = cacheService;
        }

        public async Task<string> Add(ScheduledTransferItem item, bool runImmediately)
        {
            // The id is generated here, so any id on the incoming item is overwritten before the
            // job parameters that embed it are built.
            item.Id = Guid.NewGuid().ToString();
            item.Added = DateTime.Now;

            if (item.LaunchType == LaunchType.Scheduled)
            {
                await Schedule(item);
            }

            // The item is stored before Run is called, because Run reloads it from storage by id.
            _storageService.AddScheduledTransfer(item);
            _triggerService.SendScheduledTransferItemAdded(item);

            if (runImmediately)
            {
                await Run(item.Id);
            }

            return item.Id;
        }

        public async Task Remove(string id)
        {
            // The item is loaded before its record is removed so the job lookup still has its id,
            // and the job is deleted before the record.
            var item = _storageService.GetScheduledTransfer(id);
            await EnsureJobDeleted(item);
            _storageService.RemoveScheduledTransfer(id);
            _triggerService.SendScheduledTransferRemoved(id);
        }

        public async Task Update(ScheduledTransferItem model, ScheduledTransferItem previousModel = null)
        {
            // Storage is written first in every case. Without a previous model no job is touched,
            // which Init and RemoveRun rely on. Cancellation is tested first because a
            // Scheduled-to-Manual switch would also count as a reschedule change.
            _storageService.UpdateScheduledTransfer(model);

            if (previousModel != null)
            {
                if (model.IsJobCancellationRequired(previousModel))
                {
                    await EnsureJobDeleted(model);
                }
                else if (model.IsJobRescheduleRequired(previousModel))
                {
                    // The old job is deleted before scheduling so the new job does not meet an
                    // existing job with the same id.
                    await EnsureJobDeleted(model);
                    await Schedule(model);
                }
            }

            await _triggerService.SendScheduledTransferUpdated(model);
        }

        public Task<List<ScheduledTransferItem>> GetAll()
        {
            return Task.FromResult(_storageService.GetScheduledTransfers());
        }

        public async Task EnsureDeleted(int storageId)
        {
            var items = _storageService.GetScheduledTransfers();
            // Iterates a copy, so removals made through Remove cannot change the sequence being
            // enumerated.
            foreach (var item in items.ToList())
            {
                if (ReferencesAccount(item, storageId))
                {
                    await Remove(item.Id);
                }
            }
        }

        /// <summary>
        /// True when the target, either parent folder or any source item belongs to the given
        /// account; null parts count as no match.
        /// </summary>
        private static bool ReferencesAccount(ScheduledTransferItem item, int storageId)
        {
            return
                item.TargetFolder?.AccountId == storageId ||
                item.TargetParentFolder?.AccountId == storageId ||
                item.SourceParentFolder?.AccountId == storageId ||
                (item.SourceItems?.Any(c => c.AccountId == storageId) ?? false);
        }

        public async Task OnScheduledTransferEnded(ScheduledTransferItem item, ScheduledTransferRun run)
        {
            await SendNotifications(item, run);
        }

        /// <summary>
        /// Sends the scheduled transfer completion notification through the shared dispatcher.
        /// Failures are logged and swallowed.
        /// </summary>
        private async Task SendNotifications(ScheduledTransferItem item, ScheduledTransferRun run)
        {
            try
            {
                // Rules stored on the item override the default rules from settings.
                var rules =
                    item.NotificationRules ??
                    _settingsService.GetSettings<SettingsScheduledTransfer>().DefaultNotificationRules;

                var outcome = MapOutcome(run.Status);
                // EndTime may still be null; fall back to a zero duration.
                var duration = (run.EndTime - run.StartTime) ?? TimeSpan.Zero;

                var title = JobNotifications.Title("Scheduled transfer", item.Name, outcome);
                var body = BuildBody(outcome, CommonHelper.FormatSize(run.TransferSize ?? 0), Utils.FormatDuration(duration), run);
                var data = JobNotifications.BuildArgs(
                    "ScheduledTransfer", item.Name, item.Id, outcome, run.TransferSize ?? 0, duration, run.ErrorMsg);

                await _notificationRequestService.DispatchJobNotification(rules, outcome, title, body, data);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Scheduled transfer notification dispatch {0}, Id={1}", item.Name, item.Id);
            }
        }

        /// <summary>
        /// Any status other than Completed or CompletedWithErrors, such as Faulted, is reported as
        /// an error.
        /// </summary>
        private static JobOutcome MapOutcome(ScheduledTransferRunStatus status)
        {
            switch (status)
            {
                case ScheduledTransferRunStatus.Completed: return JobOutcome.Success;
                case ScheduledTransferRunStatus.CompletedWithErrors: return JobOutcome.SuccessWithErrors;
                default: return JobOutcome.Error;
            }
        }

        private static string BuildBody(JobOutcome outcome, string size, string duration, ScheduledTransferRun run)
        {
            switch (outcome)
            {
                case JobOutcome.Success: return $"Transferred {size} in {duration}.";
                case JobOutcome.SuccessWithErrors: return $"Transferred {size} in {duration}, but some files failed.";
                default: return $"Run failed after {duration}. {run.ErrorMsg}";
            }
        }

        /// <summary>
        /// Startup pass over every stored item: it repairs interrupted runs, detects missed runs,
        /// then schedules. Items whose missed runs fall under the DisplayAndIgnore policy are
        /// collected and reported in one batch after the loop.
        /// </summary>
        public async Task Init()
        {
            var list = await GetAll();
            List<ScheduledTransferItem> missedRunsItems = new List<ScheduledTransferItem>();
            foreach (var item in list)
            {
                //converting the stored date to local time
                if (item.ScheduleType == ScheduleType.On)
                {
                    if (item.ScheduleOnDate != null)
                    {
                        // The conversion happens before Schedule, which compares this date with
                        // the local DateTime.Now.
                        item.ScheduleOnDate = item.ScheduleOnDate.Value.ToLocalTime();
                    }                   
                }
                //ensuring that item with InProgress that was not proper ended (App end meanwhile) changed to failed
                if (item.Status == ScheduledTransferStatus.InProgress)
                {
                    var run = item.GetLatestInProgressRun();
                    if(run != null)
                    {
                        // A run still InProgress at startup never finished, so it is marked
                        // Faulted and the item goes back to Ready; Update with a null previous
                        // model saves this without touching the job.
                        run.Status = ScheduledTransferRunStatus.Faulted;
                    }
                    item.Status = ScheduledTransferStatus.Ready;
                    await Update(item, null);
                }           
                if (item.LaunchType == LaunchType.Scheduled && item.Status != ScheduledTransferStatus.Disabled)
                {
                    // A positive count applies the item's policy. LastMissedRunFound is then set
                    // to now so the next startup counts only later misses, since CheckMissedRuns
                    // starts from the later of it and the latest run.
                    if (CheckMissedRuns(item) > 0)
                    {
                        if(item.MissedRunPolicy == MissedRunPolicyType.RunImmediatelyWithDelay)
                        {
                            // Not awaited, so Init goes on to the next steps and items while this
                            // run is started.
                            Run(item.Id);
                        }
                        else if(item.MissedRunPolicy == MissedRunPolicyType.DisplayAndIgnore)
                        {
                            missedRunsItems.Add(item);
                        }
                        item.LastMissedRunFound = DateTime.Now;
                        _storageService.UpdateScheduledTransfer(item);
                    }
                    if (item.ScheduleType == ScheduleType.Every)
                    {

                        // Moves the interval start to the next boundary after now, so the job is
                        // scheduled with a future start on the same grid.
                        var nextLaunch = ScheduledTransferHelper.CalculateNextIntervalLaunch(DateTime.UtcNow, item.ScheduleEvery, item.ScheduleEveryStartingTime);
                        item.ScheduleEveryStartingTime = nextLaunch.ToLocalTime();
                    }
                    await Schedule(item);
                }
            }

            if (missedRunsItems.Any())
            {
                _triggerService.SendMissedScheduledTransferRuns(missedRunsItems);
            }
        }

        /// <summary>
        /// Starts a one-off run. The '_manual' suffix keeps its job id apart from the recurring
        /// job, so EnsureJobDeleted never matches it.
        /// </summary>
        public async Task Run(string scheduledTransferId)
        {
            var item = _storageService.GetScheduledTransfer(scheduledTransferId);
            var jobParameters = new ScheduledTransferJobParameters
            {
                ScheduledTransferId = item.Id,
                JobId = $"ScheduledTransfer_{item.Id}_manual"
            };
            await _schedulerService.RunJob(typeof(ScheduledTransferJob), jobParameters);
        }

        public void Stop(string scheduledTransferId)
        {
            _cacheService.StopJob(scheduledTransferId);
        }

        public Task<int> GetActiveCount()
        {
            return Task.FromResult(_storageService.GetScheduledTransfers().Count(c => c.Status == ScheduledTransferStatus.InProgress));
        }

        public async Task RemoveRun(ScheduledTransferItem item, ScheduledTransferRun run)
        {
            // Saved without a previous model, so the schedule is left as it is.
            item.Runs.Remove(run);
            await Update(item);
        }

        public Task<ScheduledTransferItem> Get(string scheduledTransferId)
        {
            return Task.FromResult(_storageService.GetScheduledTransfer(scheduledTransferId));
        }

        public async Task<bool> HasScheduledTransfersWithSchedule()
        {
            var items = await GetAll();
            return items.Any(c => c.Status != ScheduledTransferStatus.Disabled && c.LaunchType == LaunchType.Scheduled);
        }

        /// <summary>
        /// Only Scheduled items get a job. An On item with no date, or a date not after now, is
        /// skipped because its cron expression names a single moment that cannot come again.
        /// </summary>
        private async Task Schedule(ScheduledTransferItem item)
        {
            if (item.LaunchType != LaunchType.Scheduled)
            {
                return;
            }
            if(item.ScheduleType == ScheduleType.On)
            {                
                if (item.ScheduleOnDate == null || item.ScheduleOnDate <= DateTime.Now)
                {
                    return;
                }                  
            }
            var args = GetJobParameters(item);
            await _schedulerService.ScheduleJob(typeof(ScheduledTransferJob), args, null);
        }

        private int CheckMissedRuns(ScheduledTransferItem item)
        {
            var trigger = _schedulerService.GetTrigger(GetJobParameters(item));

            // Counts from the later of the last time misses were recorded and the latest run's
            // start; when both are null the helper falls back to the creation time. For example,
            // with misses found Monday and the last run on Sunday, counting starts Monday.
            var compareDateSince = item.LastMissedRunFound ?? item.GetLatestRun()?.StartTime;
            if(item.LastMissedRunFound != null && item.GetLatestRun()?.StartTime != null)
            {
                compareDateSince = item.LastMissedRunFound > item.GetLatestRun().StartTime ? item.LastMissedRunFound : item.GetLatestRun().StartTime;
            }
            return ScheduledTransferHelper.CheckMissedRuns(trigger, item.Added, compareDateSince);
        }

        private BaseScheduledJobParameters GetJobParameters(ScheduledTransferItem item)
        {
            // The job id must match the one EnsureJobDeleted searches for, or that method would
            // not find the job to delete.
            ScheduledTransferJobParameters args = new ScheduledTransferJobParameters
            {
                ScheduledTransferId = item.Id,
                JobId = $"ScheduledTransfer_{item.Id}",
            };

            // Every items use an interval and a start time; all other types use a cron expression,
            // which may be null.
            if (item.ScheduleType == ScheduleType.Every)
            {
                args.IntervalInSeconds = ScheduledTransferHelper.GetIntervalInSeconds(item);
                args.StartTime = item.ScheduleEveryStartingTime;
            }
            else
            {
                args.CronExpression = ScheduledTransferHelper.GetCronExpression(item);
            }
            return args;
        }

        private async Task EnsureJobDeleted(ScheduledTransferItem item)
        {
            // Does nothing when no job with this id exists, so it can be called for items that
            // were never scheduled.
            var jobInfo = (await _schedulerService.GetJobs())
                .FirstOrDefault(c => c.Id == $"ScheduledTransfer_{item.Id}");
            if (jobInfo != null)
            {
                await _schedulerService.DeleteJob(jobInfo.Id);
            }
        }
    }
}
