using System;
using System.Linq;
using DalmeLio.Models.Backup;
using Quartz;

namespace DalmeLio.BackupSync.Backup
{
	/// <summary>
	/// Schedule and history helpers for backups, kept free of storage and scheduler state so they
	/// can be called from both scheduling and startup paths.
	/// </summary>
	public static class BackupHelper
	{
		public const int MaxRunHistory = 50;

		/// <summary>
		/// Builds a Quartz cron expression with a seconds field and a year field. Daily at 02:30
		/// gives "0 30 2 * * ? *". Returns null for Every, for unknown types and for a weekly
		/// backup with no days.
		/// </summary>
		public static string GetCronExpression(BackupItem backup)
		{
			if (backup == null)
				return null;

			var second = 0;
			var minute = 0;
			var hour = 0;

			switch (backup.ScheduleType)
			{
				case ScheduleType.Daily:
					minute = backup.ScheduleDailyAt.Minutes;
					hour = backup.ScheduleDailyAt.Hours;
					return $"{second} {minute} {hour} * * ? *";
				case ScheduleType.Weekly:
					if (String.IsNullOrWhiteSpace(backup.ScheduleWeeklyDays))
						return null;
					minute = backup.ScheduleWeeklyAt.Minutes;
					hour = backup.ScheduleWeeklyAt.Hours;
					var daysOfWeek = backup.ScheduleWeeklyDays;
					// Quartz needs '?' in day-of-month whenever day-of-week is set; the weekly
					// days string is inserted verbatim.
					return $"{second} {minute} {hour} ? * {daysOfWeek} *";
				default:
					return null;
			}
		}

		/// <summary>
		/// Counts trigger fire times after the later of the last run and the creation date, up to
		/// now. A result of 0 means nothing was missed.
		/// </summary>
		public static int CheckMissedRuns(ITrigger trigger, DateTimeOffset creationDate, DateTimeOffset? lastRun)
		{
			var start = lastRun ?? creationDate;
			var end = DateTimeOffset.Now;

			// The cast requires the trigger to implement IOperableTrigger; a trigger that does not
			// will throw here.
			var missedDates = TriggerUtils.ComputeFireTimesBetween((Quartz.Spi.IOperableTrigger)trigger, null, start, end)
				.Where(ft =>
					ft != start &&
					ft.UtcDateTime < end.UtcDateTime) // Ensure fire times are before the end time
				.ToList();

			return missedDates.Count;
		}

		/// <summary>
		/// Computes the next launch time for an "every N" backup, phase-locked to the
		/// configured start anchor. An unset anchor yields now + interval.
		/// </summary>
		public static DateTime CalculateNextIntervalLaunch(DateTime now, TimeSpan interval, DateTime? startingTime)
		{
			if (!startingTime.HasValue)
				return now.Add(interval);

			var start = startingTime.Value;
			if (start > now)
				return start;

			var elapsed = now - start;
			// Whole intervals already elapsed since the anchor. Anchor 08:00, interval 3h, now
			// 15:10: n = 2, next = 08:00 + 9h = 17:00.
			var n = elapsed.Ticks / interval.Ticks;
			var next = start.AddTicks(interval.Ticks * (n + 1));
			// Guards the exact-boundary case, where now lands precisely on a fire time, so the
			// result is always strictly after now.
			while (next <= now)
				next = next.Add(interval);
			return next;
		}

		/// <summary>
		/// Returns null for anything but an Every schedule and for zero or negative intervals. The
		/// value is truncated to whole seconds, so 90.7s becomes 90.
		/// </summary>
		public static int? GetIntervalInSeconds(BackupItem backup)
		{
			if (backup?.ScheduleType != ScheduleType.Every)
				return null;

			var interval = backup.ScheduleEvery;
			if (interval <= TimeSpan.Zero)
				return null;

			return (int)interval.TotalSeconds;
		}

		/// <summary>
		/// Relies on the newest-first order of Runs, so the first match is the most recent
		/// in-progress run. Returns null when Runs is null.
		/// </summary>
		public static BackupRun GetLatestInProgressRun(this BackupItem backup)
		{
			return backup.Runs?.FirstOrDefault(c => c.Status == BackupRunStatus.InProgress);
		}

		public static BackupRun GetLatestRun(this BackupItem backup)
		{
			return backup.Runs?.FirstOrDefault();
		}

		/// <summary>
		/// Missing either model forces a reschedule. Weekly days are compared case-insensitively,
		/// so a change of case alone does not reschedule.
		/// </summary>
		public static bool IsJobRescheduleRequired(this BackupItem current, BackupItem previous)
		{
			if (current == null || previous == null)
			{
				return true;
			}

			return
				current.ScheduleEveryStartingTime != previous.ScheduleEveryStartingTime ||
				current.LaunchType != previous.LaunchType ||
				current.ScheduleType != previous.ScheduleType ||
				current.ScheduleDailyAt != previous.ScheduleDailyAt ||
				current.ScheduleWeeklyAt != previous.ScheduleWeeklyAt ||
				current.ScheduleEvery != previous.ScheduleEvery ||
				!string.Equals(current.ScheduleWeeklyDays, previous.ScheduleWeeklyDays, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Only the Scheduled to Manual switch counts. Both arguments must be non-null.
		/// </summary>
		public static bool IsJobCancellationRequired(this BackupItem item, BackupItem previousItem)
		{
			return item.LaunchType == LaunchType.Manual && previousItem.LaunchType == LaunchType.Scheduled;
		}

		public static DateTime? GetStartTime(TimeSpan? startingTime)
		{
			if (!startingTime.HasValue)
				return null;

			// The TimeSpan is a time-of-day. If it has already passed today, the
			// first run is tomorrow.
			var now = DateTime.Now;
			var candidate = now.Date.Add(startingTime.Value);
			return candidate > now ? candidate : candidate.AddDays(1);
		}

		/// <summary>
		/// Caps the run history at <see cref="MaxRunHistory"/> entries, dropping the
		/// oldest runs first while never evicting an in-progress run and never
		/// evicting a run that still references its data folder.
		/// </summary>
		public static void TrimRunHistory(BackupItem backup)
		{
			var runs = backup?.Runs;
			if (runs == null || runs.Count <= MaxRunHistory)
				return;

			// Runs are stored newest-first, so iterate from the oldest end towards the
			// front, removing eligible runs until the cap is satisfied.
			for (var i = runs.Count - 1; i >= 1 && runs.Count > MaxRunHistory; i--)
			{
				// Eviction eligibility: never evict an in-progress run, nor a run that
				// still references its data folder.
				if (runs[i].Status != BackupRunStatus.InProgress && runs[i].FolderName == null)
				{
					runs.RemoveAt(i);
				}
			}
		}
	}
}
