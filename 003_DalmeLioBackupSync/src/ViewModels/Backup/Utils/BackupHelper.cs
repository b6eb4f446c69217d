/*
 * Computes when a scheduled backup job should next start and builds the text that describes its
 * launch trigger. CalculateNextLaunch picks a rule by ScheduleType and hands the weekly and
 * interval cases to private helpers. The trigger text comes from ScheduleTextFormatter, formatted
 * for the current culture.
 */
using System;
using System.Linq;
using DalmeLio.Models.Backup;

namespace DalmeLio.BackupSync.ViewModels.Backup.Utils
{
    public static class BackupHelper
    {
        public static DateTime CalculateNextLaunch(this BackupItem backup, DateTime? lastRun = null)
        {
            // Times are computed from lastRun when it is given, otherwise from the local clock;
            // any unhandled ScheduleType returns this base time unchanged.
            var now = lastRun ?? DateTime.Now;

            switch (backup.ScheduleType)
            {
                case ScheduleType.Daily:
                    // Today at ScheduleDailyAt, moved to tomorrow once that time has passed. With
                    // 09:00 set, at 14:00 the result is 09:00 tomorrow, and at exactly 09:00 it is
                    // today's 09:00.
                    return now.Date
                        .Add(backup.ScheduleDailyAt)
                        .AddDays(now.TimeOfDay > backup.ScheduleDailyAt ? 1 : 0);

                case ScheduleType.Weekly:
                    return CalculateNextWeeklyLaunch(now, backup.ScheduleWeeklyAt, backup.ScheduleWeeklyDays);

                case ScheduleType.Interval:
                    return CalculateNextIntervalLaunch(now, backup.ScheduleEvery, backup.ScheduleEveryStartingTime);

                default:
                    return now;
            }
        }

        private static DateTime CalculateNextWeeklyLaunch(DateTime now, TimeSpan time, string days)
        {
            // Days are a comma-separated list of numbers matched against DayOfWeek + 1, so Sunday
            // is 1 and Saturday is 7.
            int[] week = days.Split(',').Select(int.Parse).OrderBy(d => d).ToArray();
            int currentDay = (int)now.DayOfWeek + 1;
            var timeToRun = now.Date.Add(time);

            // Today counts only while its run time is still strictly ahead.
            if (week.Contains(currentDay) && timeToRun > now)
                return timeToRun;

            int nextDay = week.FirstOrDefault(d => d > currentDay);
            // Otherwise the next listed day later this week, or else a wrap to the first listed
            // day of next week. On Friday (6) with "2,4" there is no later day, so the result is 7
            // - 6 + 2 = 3 days ahead, which is Monday.
            return now.Date.AddDays(nextDay > 0 ? nextDay - currentDay : 7 - currentDay + week[0]).Add(time);
        }

        private static DateTime CalculateNextIntervalLaunch(DateTime now, TimeSpan interval, DateTime? startingTime)
        {
            // Without an anchor the interval is counted from the base time.
            if (!startingTime.HasValue)
                return now.Add(interval);

            DateTime anchor = startingTime.Value;

            if (anchor > now)
                return anchor;

            TimeSpan elapsed = now - anchor;
            // Counts the whole intervals since the anchor; the next boundary is one past that.
            // Anchor 08:00, interval 2 h and now 11:30 give 1 period and a result of 12:00.
            long periodsElapsed = elapsed.Ticks / interval.Ticks;
            DateTime cycleStart = anchor.AddTicks(interval.Ticks * (periodsElapsed + 1));

            // Makes sure the result lies strictly after now.
            while (cycleStart <= now)
                cycleStart = cycleStart.Add(interval);

            return cycleStart;
        }
        
        public static string GetLaunchTriggerString(this BackupItem backup)
        {
            // A manual launch type wins regardless of ScheduleType.
            if (backup.LaunchType == LaunchType.Manual) return ViewModels.Utils.ScheduleTextFormatter.Manual();
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            var timeFormat = ViewModels.Utils.ScheduleTextFormatter.TimeFormat(culture);

            switch (backup.ScheduleType)
            {
                case ScheduleType.Daily: return ViewModels.Utils.ScheduleTextFormatter.Daily(backup.ScheduleDailyAt, timeFormat, culture);
                case ScheduleType.Interval: return ViewModels.Utils.ScheduleTextFormatter.Every(backup.ScheduleEvery);
                case ScheduleType.Weekly: return ViewModels.Utils.ScheduleTextFormatter.Weekly(backup.ScheduleWeeklyAt, backup.ScheduleWeeklyDays, timeFormat, culture);
                default: return ViewModels.Utils.ScheduleTextFormatter.Manual();
            }
        }
    }
}
