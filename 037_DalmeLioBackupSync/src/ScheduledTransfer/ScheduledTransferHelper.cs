/*
 * Turns a scheduled transfer's settings into scheduler inputs and inspects its run history,
 * keeping no state between calls. Cron strings or interval seconds define a job's timing, and the
 * start-time helpers push start times into the future. CheckMissedRuns counts fire times that
 * passed without a run. The comparison extensions decide whether a saved change needs the job
 * deleted or recreated.
 */
using System;
using System.Linq;
using Quartz;
using Quartz.Spi;
using DalmeLio.Models.ScheduledTransfer;

namespace DalmeLio.BackupSync.ScheduledTransfer
{
    public static class ScheduledTransferHelper
    {
        public const int MaxRunHistory = 50;

        /// <summary>
        /// Deletes runs from the end backwards until MaxRunHistory remain, but never index 0 and
        /// never an InProgress run, so many in-progress runs can leave the list over the cap. For
        /// example, 53 idle runs lose indices 52, 51 and 50.
        /// </summary>
        public static void TrimRunHistory(ScheduledTransferItem item)
        {
            var runs = item?.Runs;
            if (runs == null || runs.Count <= MaxRunHistory)
                return;

            for (var i = runs.Count - 1; i >= 1 && runs.Count > MaxRunHistory; i--)
            {
                if (runs[i].Status != ScheduledTransferRunStatus.InProgress)
                    runs.RemoveAt(i);
            }
        }

        /// <summary>
        /// Builds a seven-field Quartz cron string, with seconds first, year last and '?' in the
        /// unused day field; Daily at 14:30 gives '0 30 14 * * ? *'. Every and unknown types get
        /// null.
        /// </summary>
        public static string GetCronExpression(ScheduledTransferItem item)
        {
            if (item == null)
                return null;

            int sec = 0;
            int min = 0;
            int hour = 0;

            switch (item.ScheduleType)
            {
                case ScheduleType.Daily:
                    min = item.ScheduleDailyAt.Minutes;
                    hour = item.ScheduleDailyAt.Hours;
                    return $"{sec} {min} {hour} * * ? *";
                case ScheduleType.Weekly:
                    if (string.IsNullOrWhiteSpace(item.ScheduleWeeklyDays))
                        return null;
                    min = item.ScheduleWeeklyAt.Minutes;
                    hour = item.ScheduleWeeklyAt.Hours;
                    // The day list is copied verbatim into the day-of-week field, so it must
                    // already be in Quartz syntax.
                    string days = item.ScheduleWeeklyDays;

                    return $"{sec} {min} {hour} ? * {days} *";
                case ScheduleType.On:
                    if (!item.ScheduleOnDate.HasValue)
                        return null;
                    DateTime dt = item.ScheduleOnDate.Value;
                    // The fixed year makes this fire at most once.
                    return $"{dt.Second} {dt.Minute} {dt.Hour} {dt.Day} {dt.Month} ? {dt.Year}";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Counts fire times after the last run (or after creation when there is none) and before
        /// now, excluding one equal to the start because that is the run itself. For example, daily
        /// at 02:00 with the last run yesterday at 02:00 and now 09:00 gives 1.
        /// </summary>
        public static int CheckMissedRuns(ITrigger trigger, DateTimeOffset creationDate, DateTimeOffset? lastRun)
        {
            DateTimeOffset start = (DateTimeOffset)(lastRun == null ? creationDate : lastRun.Value);
            DateTimeOffset end = DateTimeOffset.Now;
            var fireTimes = TriggerUtils.ComputeFireTimesBetween((IOperableTrigger)trigger, null, start, end);
            return fireTimes.Where(ft => ft != start && ft.UtcDateTime < end.UtcDateTime).ToList().Count;
        }

        /// <summary>
        /// Returns the next point after now on the grid start + k × interval, and the interval must
        /// be positive. With start 09:00, a 30-minute interval and now 10:07, two whole intervals
        /// have passed, so the result is 10:30. Without a start it returns now plus the interval,
        /// and a future start is returned unchanged.
        /// </summary>
        public static DateTime CalculateNextIntervalLaunch(DateTime now, TimeSpan interval, DateTime? startingTime)
        {
            if (startingTime == null) return now.Add(interval);
            DateTime start = startingTime.Value;
            if (start > now) return start;
            var diff = now - start;
            long currentIntervals = diff.Ticks / interval.Ticks;
            DateTime next = start.AddTicks(interval.Ticks * (currentIntervals + 1));
            while (next <= now)
            {
                next = next.Add(interval);
            }
            return next;
        }

        public static int? GetIntervalInSeconds(ScheduledTransferItem item)
        {
            if (item?.ScheduleType != ScheduleType.Every) return null;
            var interval = item.ScheduleEvery;
            if (interval <= TimeSpan.Zero) return null;
            // Fractional seconds are truncated, so 90.7 seconds becomes 90.
            return (int)interval.TotalSeconds;
        }

        public static ScheduledTransferRun GetLatestInProgressRun(this ScheduledTransferItem item)
        {
            return item.Runs?.FirstOrDefault(c => c.Status == ScheduledTransferRunStatus.InProgress);
        }

        public static ScheduledTransferRun GetLatestRun(this ScheduledTransferItem item)
        {
            return item.Runs?.FirstOrDefault();
        }

        /// <summary>
        /// A null item on either side counts as changed, and weekly day lists are compared
        /// case-insensitively.
        /// </summary>
        public static bool IsJobRescheduleRequired(this ScheduledTransferItem current, ScheduledTransferItem previous)
        {
            if (current == null || previous == null)
                return true;

            if (current.ScheduleEveryStartingTime != previous.ScheduleEveryStartingTime ||
                current.LaunchType != previous.LaunchType ||
                current.ScheduleType != previous.ScheduleType ||
                current.ScheduleDailyAt != previous.ScheduleDailyAt ||
                current.ScheduleWeeklyAt != previous.ScheduleWeeklyAt ||
                current.ScheduleEvery != previous.ScheduleEvery ||
                current.ScheduleOnDate != previous.ScheduleOnDate ||
                !string.Equals(current.ScheduleWeeklyDays, previous.ScheduleWeeklyDays, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        public static bool IsJobCancellationRequired(this ScheduledTransferItem item, ScheduledTransferItem previousItem)
        {
            return item.LaunchType == LaunchType.Manual && previousItem.LaunchType == LaunchType.Scheduled;
        }

        /// <summary>
        /// Returns today at that time if it is still ahead, otherwise tomorrow: at 15:00 a 09:00
        /// start gives tomorrow at 09:00.
        /// </summary>
        public static DateTime? GetStartTime(TimeSpan? startingTime)
        {
            if (startingTime == null)
                return null;

            var now = DateTime.Now;
            var date = now.Date.Add(startingTime.Value);
            return date > now ? (DateTime?)date : (DateTime?)date.AddDays(1);
        }
    }
}
