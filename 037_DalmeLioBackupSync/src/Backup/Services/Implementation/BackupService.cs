/*
 * Keeps backup definitions in storage in step with their scheduler jobs and reacts to their runs.
 * Adding, updating and removing a backup writes to storage, creates or deletes the "Backup_{id}"
 * job, and sends a trigger event. Init runs once at startup: it recovers runs cut off by a
 * shutdown, handles missed scheduled runs according to each backup's policy, and re-arms the
 * scheduled jobs. Manual runs use a separate "_manual" job id, so scheduled-job cleanup never
 * touches them. OnBackupEnded sends notifications and then starts a retention job.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using DalmeLio.BackupSync.Backup.Jobs;
using DalmeLio.BackupSync.Extensions;
using DalmeLio.Core;
using DalmeLio.Core.Base;
using DalmeLio.Core.Exceptions;
using DalmeLio.Core.Services;
using DalmeLio.Core.Services.Storage;
using DalmeLio.Models.Backup;
using Serilog;
using JobOutcome = DalmeLio.Core.Misc.JobOutcome;

namespace DalmeLio.BackupSync.Backup.Services.Implementation
{
	public class BackupService : IBackupService

	{
		private readonly IStorageService _storageService;
		private readonly ILogger _logger;
		private readonly ISchedulerService _schedulerService;
		private readonly ISettingsService _settingsService;
		private readonly ITriggerService _triggerService;
		private readonly DalmeLio.Requests.Services.INotificationRequestService _notificationRequestService;
		private readonly ICacheService _cacheService;

		public BackupService(IStorageService storageService,
			ILogger logger,
			ISchedulerService schedulerService,
			ISettingsService settingsService,
			ITriggerService triggerService,
			DalmeLio.Requests.Services.INotificationRequestService notificationRequestService,
			ICacheService cacheService)			
		{
			_storageService = storageService;
			_logger = logger;
			_schedulerService = schedulerService;
			_settingsService = settingsService;
			_triggerService = triggerService;
			_notificationRequestService = notificationRequestService;
			_cacheService = cacheService;
		}

		public async Task<string> Add(BackupItem backup, bool runImmediately)
		{
			// Id and FileNameId must be set before Schedule, because the job id and its parameters
			// are built from backup.Id.
			backup.Id = Guid.NewGuid().ToString();
			backup.Added = DateTime.Now;
			backup.FileNameId = Core.Misc.CommonHelper.RandomString(3);

			if (backup.LaunchType == LaunchType.Scheduled)
				await Schedule(backup);

			_storageService.AddBackup(backup);
			_triggerService.SendBackupItemAdded(backup);

			//Run the backup here
			if (runImmediately)
				await Run(backup.Id);

			return backup.Id;
		}

		public async Task Remove(string id)
		{
			var backup = _storageService.GetBackup(id);
			await EnsureJobDeleted(backup);
			// The scheduler job is deleted before the storage entry, since EnsureJobDeleted only
			// needs the backup's Id.
			_storageService.RemoveBackup(id);
			_triggerService.SendBackupRemoved(id);
		}

		public async Task Update(BackupItem model, BackupItem previousModel = null)
		{
			// Storage is updated first. With no previous model, as when Init or RemoveRun call
			// this, nothing is rescheduled and only the update event is sent.
			_storageService.UpdateBackup(model);

			if (previousModel != null)
			{
				// Switching from Scheduled to Manual only deletes the job. Any other schedule
				// change deletes the job and schedules it again, and Schedule itself skips
				// non-scheduled backups.
				if (model.IsJobCancellationRequired(previousModel))
				{
					await EnsureJobDeleted(model);
				}
				else if (model.IsJobRescheduleRequired(previousModel))
				{
					await EnsureJobDeleted(model);
					await Schedule(model);
				}
			}
			await _triggerService.SendBackupUpdated(model);
		}

		public Task<List<BackupItem>> GetAll()
		{
			return Task.FromResult(_storageService.GetBackups());
		}

		public async Task EnsureDeleted(int storageId)
		{
			var backups = _storageService.GetBackups();
			// ToList iterates over a copy, so removing backups inside the loop does not disturb
			// the enumeration.
			foreach (var backup in backups.ToList())
			{
				// A backup is removed when its target or any source item uses the storage account.
				// A null SourceItems counts as no match.
				if (backup.TargetFolder.AccountId != storageId && backup.SourceItems?.Any(c => c.AccountId == storageId) != true)
					continue;

				await Remove(backup.Id);
			}
		}

		public async Task OnBackupEnded(BackupItem backup, BackupRun run)
		{
			await SendNotifications(backup, run);

			// The random suffix gives each retention job a fresh id rather than reusing one per
			// backup.
			var parameters = new RetentionCleaningParameters()
			{
				BackupId = backup.Id,
				JobId = $"Retention_{backup.Id}_{Core.Misc.CommonHelper.RandomInt(1000)}"
			};

			await _schedulerService.RunJob(typeof(RetentionCleaningJob), parameters);
		}

		private async Task SendNotifications(BackupItem backup, BackupRun run)
		{
			// Every failure here is logged and swallowed, so a broken notification never stops
			// OnBackupEnded from starting the retention job.
			try
			{
				var rules = backup.NotificationRules ?? _settingsService.GetSettings<SettingsBackup>().DefaultNotificationRules;
				var outcome = MapOutcome(run.Status);
				// If either time is null, the subtraction yields null and the duration becomes
				// zero.
				var duration = (run.EndTime - run.StartTime) ?? TimeSpan.Zero;
				var title = Extensions.JobNotifications.Title("Backup", backup.Name, outcome);
				var body = BuildBody(outcome, Core.Misc.CommonHelper.FormatSize(run.TransferSize ?? 0), Core.Base.Utils.FormatDuration(duration), run);
				var args = Extensions.JobNotifications.BuildArgs("Backup", backup.Name, backup.Id, outcome, run.TransferSize ?? 0, duration, run.ErrorMsg, run.FolderName);
				await _notificationRequestService.DispatchJobNotification(rules, outcome, title, body, args);
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Backup notification dispatch {0}, Id={1}", backup.Name, backup.Id);
			}
		}

		private static JobOutcome MapOutcome(BackupRunStatus status)
		{
			switch (status)
			{
				case BackupRunStatus.Success:
					return JobOutcome.Succeeded;
				case BackupRunStatus.Warning:
					return JobOutcome.Warning;
				// Every other status, including InProgress and InterruptedByAppClose, is reported
				// as Failed.
				default:
					return JobOutcome.Failed;
			}
		}

		private static string BuildBody(JobOutcome outcome, string size, string duration, BackupRun run)
		{
			switch (outcome)
			{
				case JobOutcome.Succeeded:
					return $"Backed up {size} to '{run.FolderName}' in {duration}.";
				case JobOutcome.Warning:
					return $"Backed up {size} to '{run.FolderName}' in {duration}, but some files failed.";
				default:
					// The failure text reports only the duration and the error message, since no
					// size or folder applies.
					return $"Run failed after {duration}. {run.ErrorMsg}";
			}
		}

		public async Task Init()
		{
			var backups = await GetAll();
			var missedRunsBackups = new List<BackupItem>();

			foreach (var backup in backups)
			{
				if (backup.Status == BackupStatus.InProgress)
				{
					// Backup was interrupted (e.g. application closed while running), mark it as failed
					var inProgressRun = backup.GetLatestInProgressRun();
					if (inProgressRun != null)
					{
						// The run is marked as interrupted so that it stays in history as a
						// distinct status instead of looking still active.
						inProgressRun.Status = BackupRunStatus.InterruptedByAppClose;
						// Remove the data of the interrupted run, if configured.
						if (_settingsService.GetSettings<SettingsBackup>().AutoDeleteInterruptedBackupData)
						{
							// The folder removal is started without awaiting it. FolderName is
							// then cleared, which also lets TrimRunHistory evict this run later.
							_ = RemoveBackupFolder(backup.Id, inProgressRun.FolderName);
							inProgressRun.FolderName = null;
						}
					}
					backup.Status = BackupStatus.Idle;
					// This call passes no previous model, so it persists the change without
					// rescheduling. Scheduling happens further down.
					await Update(backup);
				}

				if (backup.LaunchType == LaunchType.Scheduled && backup.Status != BackupStatus.Disabled)
				{
					if (CheckMissedRuns(backup) > 0)
					{
						if (backup.MissedRunPolicy == MissedRunPolicyType.RunImmediatelly)
						{
							// Run-now decouples service init from the missed-run outcome:
							// react shortly after startup (before the trigger is re-armed) rather
							// than before initialization has fully completed.
							_ = RunAfterStartupGracePeriod(backup.Id);
						}
						else if (backup.MissedRunPolicy == MissedRunPolicyType.Notify)
						{
							missedRunsBackups.Add(backup);
						}

						// Stamping LastMissedRunFound moves the reference point used by
						// CheckMissedRuns, so the same missed times are not counted again at the
						// next startup.
						backup.LastMissedRunFound = DateTime.Now;
						_storageService.UpdateBackup(backup);
					}

					// For an every-N backup, always re-anchor the next launch onto the
					// configured phase. This both snaps the start onto the anchor and
					// advances the run after any catch-up above, rather than resuming a
					// stale phase inherited from a previous session.
					if (backup.ScheduleType == ScheduleType.Every)
					{
						// The helper moves the anchor forward by whole intervals past now. For
						// example, an 08:00 anchor with a 6 h interval at 15:30 gives n = 1 and a
						// next launch at 20:00.
						var next = BackupHelper.CalculateNextIntervalLaunch(
								DateTime.UtcNow,
								backup.ScheduleEvery,
								backup.ScheduleEveryStartingTime)
							.ToLocalTime();
						backup.ScheduleEveryStartingTime = next;
					}

					await Schedule(backup);
				}
			}

			// Backups under the Notify policy are gathered and sent as a single event after the
			// loop.
			if (missedRunsBackups.Any())
				_triggerService.SendMissedRuns(missedRunsBackups);
		}

		private async Task RunAfterStartupGracePeriod(string backupId)
		{
			// This task is discarded by its caller, so the error is logged here rather than
			// thrown.
			await Task.Delay(TimeSpan.FromSeconds(10));
			try
			{
				await Run(backupId);
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Missed backup run {0}", backupId);
			}
		}

		public async Task Run(string backupId)
		{
			var backup = _storageService.GetBackup(backupId);
			var parameters = new BackupJobParameters()
			{
				BackupId = backup.Id,
				JobId = $"Backup_{backup.Id}_manual",
			};
			await _schedulerService.RunJob(typeof(BackupJob), parameters);
		}

		public void Stop(string backupId)
		{
			_cacheService.StopJob(backupId);
		}

		public Task<int> GetActiveCount()
		{
			var backups = _storageService.GetBackups();
			var result = backups.Count(c =>
				c.Status == BackupStatus.InProgress);
			return Task.FromResult(result);
		}
		public async Task RemoveRun(BackupItem backup, BackupRun run)
		{
			if (run.FolderName != null)
				await RemoveBackupFolder(backup.Id, run.FolderName);
			backup.Runs.Remove(run);
			await Update(backup);
		}

		private async Task RemoveBackupFolder(string backupId, string folderName)
		{
			if (folderName == null)
				_logger.Warning("Backup folder removal. FolderName is null");
			try
			{
				var target = (await Get(backupId)).TargetFolder;
				var account = Core.Base.AccountsProvider.Instance.Get(target.AccountId);
				var api = Core.Base.ConnectionManagerProvider.GetConnectionManager(account);
				var folders = await api.GetFolderContent(target);

				// The entry is matched by exact name inside the target folder. If no entry
				// matches, the method returns without doing anything.
				var file = folders?.FirstOrDefault(c => c.Name == folderName);
				if (file == null)
					return;

				await api.Remove(file);
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Backup folder removal");
				// The error is logged and then rethrown, so callers that await this method see the
				// failure.
				throw;
			}
		}

		public Task<BackupItem> Get(string backupId)
		{
			return Task.FromResult(_storageService.GetBackup(backupId));
		}

		public async Task<bool> HasScheduledBackups()
		{
			var backups = await GetAll();
			return backups.Any(c => c.Status != BackupStatus.Disabled && c.LaunchType == LaunchType.Scheduled);
		}

		private async Task Schedule(BackupItem backupItem)
		{
			if (backupItem.LaunchType != LaunchType.Scheduled)
			{
				return;
			}

			var parameters = GetJobParameters(backupItem);
			await _schedulerService.ScheduleJob(typeof(BackupJob), parameters);
		}

		private int CheckMissedRuns(BackupItem backupItem)
		{
			var trigger = _schedulerService.GetTrigger(GetJobParameters(backupItem));

			var lastMissedRun = backupItem.LastMissedRunFound;
			var lastRun = backupItem.GetLatestRun()?.StartTime;
			// The later of the last missed-run stamp and the newest run's start is used, or
			// whichever one exists. If both are null, the helper falls back to backup.Added.
			var reference = lastMissedRun.HasValue && lastRun.HasValue
				? (lastMissedRun > lastRun ? lastMissedRun : lastRun)
				: (lastMissedRun ?? lastRun);

			return BackupHelper.CheckMissedRuns(trigger, backupItem.Added, reference);
		}

		private BaseScheduledJobParameters GetJobParameters(BackupItem backupItem)
		{
			var parameters = new BackupJobParameters
			{
				BackupId = backupItem.Id,
				JobId = $"Backup_{backupItem.Id}",
			};

			// Every-N backups are driven by an interval and a start time. The other schedule types
			// use a cron expression, which may be null, for example for a weekly backup with no
			// days set.
			if (backupItem.ScheduleType == ScheduleType.Every)
			{
				parameters.IntervalInSeconds = BackupHelper.GetIntervalInSeconds(backupItem);
				parameters.StartTime = backupItem.ScheduleEveryStartingTime;
			}
			else
			{
				parameters.CronExpression = BackupHelper.GetCronExpression(backupItem);
			}

			return parameters;
		}

		private async Task EnsureJobDeleted(BackupItem backup)
		{
			// The exact id match means only the scheduled job is deleted, not the "_manual" or
			// retention jobs.
			var job = (await _schedulerService.GetJobs()).FirstOrDefault(c => c.Id == $"Backup_{backup.Id}");
			if (job != null)
			{
				await _schedulerService.DeleteJob(job.Id);
			}
		}
	}
}
