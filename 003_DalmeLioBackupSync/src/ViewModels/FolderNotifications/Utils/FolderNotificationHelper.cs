using DalmeLio.BackupSync.ViewModels.Utils;
using DalmeLio.Models.FolderNotification;
using System;
using System.Linq;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications.Utils
{
    /// <summary>
    /// Schedule maths and display text for folder notifications, kept free of UI state so the
    /// wizard and the list can share it.
    /// </summary>
    public static class FolderNotificationHelper
    {
        /// <summary>
        /// lastRun replaces the current time as the reference point; with no schedule type matched,
        /// the reference time itself is returned.
        /// </summary>
        public static DateTime CalculateNextLaunch(FolderNotificationItem folderNotification, DateTime? lastRun = null)
        {
            var now = lastRun ?? DateTime.Now;

            switch (folderNotification.ScheduleType)
            {
                case FolderNotificationScheduleType.Daily:
                {
                    // Today's date plus the configured time of day, e.g. 14:30 with now at 09:00
                    // gives today 14:30.
                    var candidate = now.Date.Add(folderNotification.ScheduleDailyAt);

                    //if the scheduled time already passed today, move to the next day
                    return candidate.AddDays(now.TimeOfDay > folderNotification.ScheduleDailyAt ? 1 : 0);
                }
                case FolderNotificationScheduleType.Weekly:
                {
                    return CalculateNextWeeklyLaunch(now, folderNotification.ScheduleWeeklyAt, folderNotification.ScheduleWeeklyDays);
                }
                case FolderNotificationScheduleType.Interval:
                {
                    return CalculateNextIntervalLaunch(now, folderNotification.ScheduleEvery, folderNotification.ScheduleEveryStartingTime);
                }
            }

            return now;
        }

        /// <summary>
        /// days is a comma-separated list of day numbers where 1 is Sunday and 7 is Saturday; an
        /// empty or non-numeric entry makes int.Parse throw.
        /// </summary>
        private static DateTime CalculateNextWeeklyLaunch(DateTime now, TimeSpan time, string days)
        {
            //convert string to number
            var weeklyDays = days
                .Split(',')
                .Select(int.Parse)
                .OrderBy(d => d) //sort ascendingly
                .ToArray();

            // DayOfWeek counts Sunday as 0, so adding 1 matches the 1..7 numbering stored in the
            // days string.
            var currentDay = (int) now.DayOfWeek + 1;
            // Same-day comparison is strict, so a launch time equal to now does not fire today and
            // moves to the next scheduled day.
            var todayLaunch = now.Date.Add(time);

            //if today is one of the scheduled days and its time hasn't elapsed yet, fire today
            if (weeklyDays.Contains(currentDay) && todayLaunch > now)
            {
                return todayLaunch;
            }

            //first scheduled day later this week
            var laterThisWeek = weeklyDays.FirstOrDefault(d => d > currentDay);

            //otherwise wrap into the next week and take the first scheduled day
            return now.Date.AddDays(laterThisWeek > 0
                    ? laterThisWeek - currentDay
                    : 7 - currentDay + weeklyDays[0])
                .Add(time);
        }

        /// <summary>
        /// A null startingTime means no fixed grid; otherwise runs fall on anchor + k * interval.
        /// </summary>
        private static DateTime CalculateNextIntervalLaunch(DateTime now, TimeSpan interval, DateTime? startingTime)
        {
            if (startingTime == null)
            {
                //no anchor - the next run is simply one interval from now
                return now.Add(interval);
            }

            var anchor = startingTime.Value;

            //anchor already lies in the future - that is the next run
            if (anchor > now)
            {
                return anchor;
            }

            //how many intervals after the anchor have already elapsed
            var elapsed = now - anchor;
            // A zero interval would divide by zero here, so callers must keep ScheduleEvery
            // positive. Example: anchor 08:00, interval 90 min, now 11:10 gives 2 whole intervals
            // and a next run at 12:30.
            var intervals = (long)(elapsed.Ticks / interval.Ticks);

            //step forward from the anchor so repeated runs don't accumulate drift
            var next = anchor.AddTicks(interval.Ticks * (intervals + 1));

            //defensive catch-up in case the computed run is not after now
            while (next <= now)
            {
                next = next.Add(interval);
            }

            return next;
        }

        /// <summary>
        /// Manual launches are described as manual whatever schedule type is stored; an unknown
        /// schedule type falls back to the same text.
        /// </summary>
        public static string GetLaunchTriggerString(FolderNotificationItem folderNotification)
        {
            if (folderNotification.LaunchType == FolderNotificationLaunchType.Manual)
            {
                return ScheduleTextFormatter.Manual();
            }

            // Time format and culture come from the current UI culture so the text matches the
            // user's locale.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            var timeFormat = ScheduleTextFormatter.TimeFormat(culture);

            switch (folderNotification.ScheduleType)
            {
                case FolderNotificationScheduleType.Daily:
                    return ScheduleTextFormatter.Daily(folderNotification.ScheduleDailyAt, timeFormat, culture);

                case FolderNotificationScheduleType.Interval:
                    return ScheduleTextFormatter.Every(folderNotification.ScheduleEvery);

                case FolderNotificationScheduleType.Weekly:
                    return ScheduleTextFormatter.Weekly(
                        folderNotification.ScheduleWeeklyAt,
                        folderNotification.ScheduleWeeklyDays,
                        timeFormat,
                        culture);

                default:
                    return ScheduleTextFormatter.Manual();
            }
        }
    }
}
