/*
 * Each method fills one localized template with formatted values. Daily, Weekly and OnDate take a
 * time format string, such as the one TimeFormat returns, together with a culture for formatting
 * the clock time. Every and Manual need no culture.
 */
using DalmeLio.Core.Localization;
using DalmeLio.Models.FolderNotification;
using System;
using System.Globalization;
using System.Linq;

namespace DalmeLio.BackupSync.ViewModels.Utils;

/// <summary>
/// Maps the schedule model (<see cref="FolderNotificationScheduleType"/>, interval, time of day,
/// weekday mask, optional "on a date") to a human-readable schedule string.
/// </summary>
public static class ScheduleTextFormatter
{
    public static string Manual() => Loc.Get("Common.Schedule.Manual");

    /// <summary>
    /// The .NET culture's time format (12- or 24-hour) for the schedule strings.
    /// </summary>
    public static string TimeFormat(CultureInfo culture)
        => culture.DateTimeFormat.ShortTimePattern.Contains("h") ? "h:mm tt" : "HH:mm";

    /// <summary>
    /// The time of day is added to today's date only so it can be formatted as a clock time.
    /// </summary>
    public static string Daily(TimeSpan at, string timeFormat, CultureInfo culture)
        => Loc.Get("Common.Schedule.DailyAt", DateTime.Today.Add(at).ToString(timeFormat, culture));

    /// <summary>
    /// 30 s gives EverySec(30); 45 min gives EveryMin(45); 90 s gives EveryMinute because Minutes
    /// is 1. 2 h 30 min gives EveryHrsMin(2, 30); 36 h gives EveryDays(1), dropping the leftover
    /// hours.
    /// </summary>
    public static string Every(TimeSpan interval)
    {
        if (interval.TotalMinutes < 1)
            return Loc.Get("Common.Schedule.EverySec", interval.TotalSeconds);
        if (interval.TotalHours < 1)
            return interval.Minutes == 1
                ? Loc.Get("Common.Schedule.EveryMinute")
                : Loc.Get("Common.Schedule.EveryMin", interval.Minutes);
        if (interval.TotalHours == 1)
            return Loc.Get("Common.Schedule.EveryHour");
        if (interval.TotalHours < 24)
            return interval.Minutes <= 0
                ? Loc.Get("Common.Schedule.EveryHrs", (int)interval.TotalHours)
                : Loc.Get("Common.Schedule.EveryHrsMin", (int)interval.TotalHours, interval.Minutes);
        return Loc.Get("Common.Schedule.EveryDays", (int)interval.TotalDays);
    }

    public static string Weekly(TimeSpan time, string days, string timeFormat, CultureInfo culture)
    {
        // Days are comma-separated numbers, sorted ascending. Day d maps to DayOfWeek d-1, so 1 is
        // Sunday and 7 is Saturday. Day names come from Loc.Culture, while the time uses the
        // culture passed in.
        var nums = days.Split(',').Select(int.Parse).OrderBy(d => d).ToArray();
        var names = nums.Select(d => Loc.Culture.DateTimeFormat.GetAbbreviatedDayName((DayOfWeek)(d - 1))).ToArray();
        // A run of days is collapsed into a range. "2,3,4,5,6" gives Mon-Fri with English names,
        // "1,3" lists "Sun, Tue", and a single day shows only its name.
        var dayPart = IsConsecutive(nums)
            ? nums.Length == 1 ? names[0] : $"{names[0]}-{names[names.Length - 1]}"
            : string.Join(", ", names);
        return Loc.Get("Common.Schedule.WeeklyAt", dayPart, DateTime.Today.Add(time).ToString(timeFormat, culture));
    }

    public static string OnDate(DateTime? onDate, string timeFormat, CultureInfo culture)
    {
        // Without a date the generic phrase is used. A date is shown with the fixed "MMM d, yyyy"
        // pattern in Loc.Culture.
        if (!onDate.HasValue)
            return Loc.Get("Common.Schedule.OnADate");
        var d = onDate.Value;
        return Loc.Get("Common.Schedule.OnDateAt",
            d.ToString("MMM d, yyyy", Loc.Culture),
            d.ToString(timeFormat, culture));
    }

    /// <summary>
    /// Zero or one number counts as consecutive. A repeated day such as 2,2 breaks the run, so the
    /// days are listed instead of shown as a range.
    /// </summary>
    private static bool IsConsecutive(int[] numbers)
    {
        if (numbers.Length <= 1)
            return true;
        for (int i = 1; i < numbers.Length; i++)
        {
            if (numbers[i] != numbers[i - 1] + 1)
                return false;
        }
        return true;
    }
}
