/*
 * Works out when a scheduled transfer should next run, and builds the text that describes its
 * trigger. CalculateNextLaunch picks the rule from ScheduleType and measures from lastRun or from
 * the current local time. It hands weekly and interval schedules to the private helpers.
 * GetLaunchTriggerString passes the same schedule fields to ScheduleTextFormatter along with the
 * current culture.
 */
using System;
using System.Globalization;
using System.Linq;
using DalmeLio.BackupSync.ViewModels.Utils;
using DalmeLio.Models.ScheduledTransfer;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Utils
{
    public static class ScheduledTransferHelper
    {
        public static DateTime? CalculateNextLaunch(ScheduledTransferItem item, DateTime? lastRun = null)
        {
            // Daily example: lrun 10:00 with ScheduleDailyAt 09:00 gives 09:00 tomorrow, and lrun
            // at exactly 09:00 also moves to tomorrow because the test is >=. OnDate yields null
            // once the date is not after lrun, and unlisted schedule types return lrun itself.
            var lrun = lastRun ?? DateTime.Now;
            DateTime? nextLaunch = item.ScheduleType switch
            {
                ScheduleType.Daily   => lrun.Date.Add(item.ScheduleDailyAt).AddDays(lrun.TimeOfDay >= item.ScheduleDailyAt ? 1 : 0),
                ScheduleType.Weekly  => CalculateNextWeeklyLaunch(lrun, item.ScheduleWeeklyAt, item.ScheduleWeeklyDays),
                ScheduleType.Every   => CalculateNextIntervalLaunch(lrun, item.ScheduleEvery, item.ScheduleEveryStartingTime),
                ScheduleType.OnDate => item.ScheduleOnDate is { } onDate && onDate > lrun ? onDate : (DateTime?)null,
                _                    => lrun
            };
            return nextLaunch;
        }

        private static DateTime CalculateNextWeeklyLaunch(DateTime now, TimeSpan time, string days)
        {
            // Days are comma-separated numbers matched against currentDay, which maps Sunday to 1
            // through Saturday to 7. Example: on a Wednesday (4) with days "2,6", 4 is not listed
            // and nextDay is 6, so the result is two days later at time. With days "2" alone,
            // nextDay defaults to 0 and the jump is 7 - 4 + 2 = 5 days, to the next Monday.
            var daysOfWeek = days.Split(',').Select(int.Parse).OrderBy(d => d).ToArray();
            var currentDay = ((int)now.DayOfWeek) + 1;
            var nextOccurrence = now.Date.Add(time);

            // Today counts only if it is listed and time is still ahead. Otherwise, a lone listed
            // day wraps to the same weekday next week.
            if (daysOfWeek.Contains(currentDay) && nextOccurrence > now)
                return nextOccurrence;

            var nextDay = daysOfWeek.FirstOrDefault(d => d > currentDay);
            nextOccurrence = now.Date.AddDays(nextDay > 0 ? nextDay - currentDay : 7 - currentDay + daysOfWeek[0]);

            return nextOccurrence.Add(time);
        }

        private static DateTime CalculateNextIntervalLaunch(DateTime now, TimeSpan interval, DateTime? startingTime)
        {
            if (startingTime == null)
                return now.Add(interval);

            var startingPoint = startingTime.Value;
            if (startingPoint > now)
                return startingPoint;

            // Example: start 08:00, interval 2 h and now 13:30 give 5.5 h elapsed and 2 whole
            // intervals. The result is 08:00 + 3 × 2 h = 14:00, which is strictly after now.
            var elapsedTime = now - startingPoint;
            var intervalsPassed = elapsedTime.Ticks / interval.Ticks;
            var nextOccurrence = startingPoint.AddTicks(interval.Ticks * (intervalsPassed + 1));

            while (nextOccurrence <= now)
            {
                nextOccurrence = nextOccurrence.Add(interval);
            }

            return nextOccurrence;
        }

        public static string GetLaunchTriggerString(ScheduledTransferItem item)
        {
            // A manual launch type wins over any schedule fields still stored on the item.
            if (item.LaunchType == LaunchType.Manual)
                return ScheduleTextFormatter.Manual();

            var culture = CultureInfo.CurrentCulture;
            var format = ScheduleTextFormatter.TimeFormat(culture);

            return item.ScheduleType switch
            {
                ScheduleType.Daily   => ScheduleTextFormatter.Daily(item.ScheduleDailyAt, format, culture),
                ScheduleType.Every   => ScheduleTextFormatter.Every(item.ScheduleEvery),
                ScheduleType.Weekly  => ScheduleTextFormatter.Weekly(item.ScheduleWeeklyAt, item.ScheduleWeeklyDays, format, culture),
                ScheduleType.OnDate => ScheduleTextFormatter.OnDate(item.ScheduleOnDate, format, culture),
                _                    => ScheduleTextFormatter.Manual(),
            };
        }
    }
}
