/*
 * Provides schedule arithmetic for folder-notification jobs: Quartz cron strings, missed-fire
 * counts, interval launch times and a daily start time. It also has extension checks that compare
 * an edited item with its prior state to decide whether the job must be rescheduled or cancelled.
 */
using System;
using System.Linq;

using DalmeLio.Core.Misc;
using DalmeLio.Models.FolderNotification;

using Quartz;
using Quartz.Spi;


namespace DalmeLio.BackupSync.FolderNotifications
{
	public static class FolderNotificationHelper
	{
		/// <summary>
		/// Builds a Quartz cron string (seconds, minutes, hours, day of month, month, day of week,
		/// year); for example, Daily at 08:30 gives "0 30 8 * * ? *". The weekly days string is
		/// inserted unchanged, and any other schedule type yields null.
		/// </summary>
		public static string GetCronExpression(FolderNotificationItem folderNotification)
		{
			if (folderNotification is null)
			{
				return null;
			}

			// http://www.cronmaker.com

			int seconds = 0;
			int minutes = 0;
			int hours = 0;

			switch (folderNotification.ScheduleType)
			{
				case FolderNotificationScheduleType.Daily:
					minutes = folderNotification.ScheduleDailyAt.Minutes;
					hours = folderNotification.ScheduleDailyAt.Hours;
					return $"{seconds} {minutes} {hours} * * ? *";

				case FolderNotificationScheduleType.Weekly:
					if (string.IsNullOrWhiteSpace(folderNotification.ScheduleWeeklyDays))
					{
						return null;
					}

					minutes = folderNotification.ScheduleWeeklyAt.Minutes;
					hours = folderNotification.ScheduleWeeklyAt.Hours;
					string days = folderNotification.ScheduleWeeklyDays;

					return $"{seconds} {minutes} {hours} ? * {days} *";

				default:
					return null;
			}
		}

		/// <summary>
		/// Counts the trigger's fire times from the last run, or from creation if it never ran, up
		/// to now, leaving out the start instant itself. The trigger must implement
		/// IOperableTrigger for the cast.
		/// </summary>
		public static int CheckMissedRuns(ITrigger trigger, DateTimeOffset creationDate, DateTimeOffset? lastRun)
		{
			DateTimeOffset start = lastRun ?? creationDate;
			DateTimeOffset end = DateTimeOffset.Now;

			return TriggerUtils.ComputeFireTimesBetween((IOperableTrigger) trigger, null, start, end)
			                   .Where(ft => ft != start && ft.UtcDateTime < end.UtcDateTime)
			                   .ToList()
			                   .Count;
		}

		/// <summary>
		/// <para>Calculating the next launch of a scheduled interval job</para>
		/// <para>According to the starting time, the defined interval and the current time</para>
		/// </summary>
		/// <param name="now">The current time</param>
		/// <param name="interval">The schedule interval</param>
		/// <param name="startingTime">The schedule starting time</param>
		/// <returns>The schedule next launch time</returns>
		public static DateTime CalculateNextIntervalLaunch(DateTime now, TimeSpan interval, DateTime? startingTime)
		{
			// With no anchor, the next launch is simply one interval from now. Otherwise it is the
			// first anchor-aligned step after now: anchor 10:00, interval 15 min, now 10:40 gives
			// 2 completed intervals and a next launch of 10:45. A zero interval throws
			// DivideByZeroException here.
			if (startingTime is null)
			{
				return now.Add(interval);
			}

			DateTime anchor = startingTime.Value;

			if (anchor > now)
			{
				return anchor;
			}

			TimeSpan elapsed = now - anchor;
			long completedIntervals = elapsed.Ticks / interval.Ticks;
			DateTime next = anchor.AddTicks(interval.Ticks * (completedIntervals + 1));

			while (next <= now)
			{
				next = next.Add(interval);
			}

			return next;
		}

		public static int? GetIntervalInSeconds(FolderNotificationItem folderNotification)
		{
			// A null item also returns null, because the null-conditional comparison is then
			// unequal to Interval.
			if (folderNotification?.ScheduleType != FolderNotificationScheduleType.Interval)
			{
				return null;
			}

			TimeSpan interval = folderNotification.ScheduleEvery;
			if (interval <= TimeSpan.Zero)
			{
				return null;
			}

			// Fractional seconds are truncated, so 90.7 seconds becomes 90.
			return (int) interval.TotalSeconds;
		}

		/// <summary>
		/// Gets the latest in progress run.
		/// </summary>
		/// <param name="folderNotification">The folder notification item.</param>
		/// <returns></returns>
		public static FolderNotificationRun GetLatestInProgressRun(this FolderNotificationItem folderNotification)
		{
			// Picks the first Running entry in the list's own order, or null when Runs is null.
			return folderNotification.Runs?.FirstOrDefault(c => c.Status == FolderNotificationRunStatus.Running);
		}

		/// <summary>
		/// Gets the latest run.
		/// </summary>
		/// <param name="folderNotification">The folder notification item.</param>
		/// <returns></returns>
		public static FolderNotificationRun GetLatestRun(this FolderNotificationItem folderNotification)
		{
			return folderNotification.Runs?.FirstOrDefault();
		}

		public static bool IsJobRescheduleRequired(this FolderNotificationItem current, FolderNotificationItem previous)
		{
			// A missing item on either side always forces a reschedule.
			if (current is null || previous is null)
			{
				return true;
			}

			// Weekly days are compared case-insensitively, so "mon" and "MON" don't trigger a
			// reschedule.
			return current.ScheduleEveryStartingTime != previous.ScheduleEveryStartingTime ||
			       current.LaunchType != previous.LaunchType ||
			       current.ScheduleType != previous.ScheduleType ||
			       current.ScheduleDailyAt != previous.ScheduleDailyAt ||
			       current.ScheduleWeeklyAt != previous.ScheduleWeeklyAt ||
			       current.ScheduleEvery != previous.ScheduleEvery ||
			       !string.Equals(current.ScheduleWeeklyDays, previous.ScheduleWeeklyDays, StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsJobCancellationRequired(this FolderNotificationItem item, FolderNotificationItem previousItem)
		{
			// True only for a Start to Stop transition. Neither argument is null-checked.
			return item.LaunchType == FolderNotificationLaunchType.Stop && previousItem.LaunchType == FolderNotificationLaunchType.Start;
		}

		public static DateTime? GetStartTime(TimeSpan? startingTime)
		{
			if (startingTime is null)
			{
				return null;
			}

			// Gives the next occurrence of the time of day: at 14:00, 09:00 resolves to tomorrow
			// and 15:00 to today. A time equal to now rolls over to tomorrow.
			DateTime now = DateTime.Now;
			DateTime candidate = now.Date.Add(startingTime.Value);

			return candidate > now ? candidate : candidate.AddDays(1);
		}
	}
}
