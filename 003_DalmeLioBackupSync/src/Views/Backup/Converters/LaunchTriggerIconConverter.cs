/*
 * Multi-value converter that chooses a trigger icon resource from a launch type at index 0 and a
 * schedule type at index 1, for one-way bindings only.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using DalmeLio.BackupSync.ViewModels.Backup;
using DalmeLio.Models.Backup;
using DalmeLio.Translations;

namespace DalmeLio.BackupSync.Views.Backup.Converters
{
    public class LaunchTriggerIconConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // ElementAtOrDefault and the nullable casts turn a missing or wrongly typed value into
            // null, so no branch below matches it.
            var launchType = values.ElementAtOrDefault(0) as LaunchType?;
            var scheduleType = values.ElementAtOrDefault(1) as ScheduleType?;

            var iconKey = "";
            // A manual launch takes priority over any schedule; for example, Manual with Daily
            // still gives the manual icon.
            if (launchType == LaunchType.Manual)
                iconKey = "TriggerManualIcon";
            else if (scheduleType == ScheduleType.Daily)
                iconKey = "TriggerDailyIcon";
            else if (scheduleType == ScheduleType.Every)
                iconKey = "TriggerEveryIcon";
            else if (scheduleType == ScheduleType.Weekly)
                iconKey = "TriggerWeeklyIcon";

            // TryFindResource, unlike FindResource, returns null rather than throwing when a key
            // has no resource.
            return Application.Current.TryFindResource(iconKey);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
