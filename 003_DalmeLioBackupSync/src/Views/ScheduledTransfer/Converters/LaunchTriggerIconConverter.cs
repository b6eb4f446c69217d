/*
 * Chooses a scheduled transfer's trigger icon from two bound values, LaunchType first and
 * ScheduleType second. A Manual launch outranks any schedule. Otherwise Daily, Every or Weekly
 * picks the matching application resource.
 */
using DalmeLio.Models.ScheduledTransfer;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer.Converters
{
    public class LaunchTriggerIconConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing or wrongly typed entry becomes null and matches none of the branches.
            var loadType = values.ElementAtOrDefault(0) as LaunchType?;
            var profileType = values.ElementAtOrDefault(1) as ScheduleType?;

            var resourceKey = "";

            // Tested before the schedule, so Manual with Daily still yields TriggerManualIcon.
            if (loadType == LaunchType.Manual)
            {
                resourceKey = "TriggerManualIcon";
            }
            else if (profileType == ScheduleType.Daily)
            {
                resourceKey = "TriggerDailyIcon";
            }
            else if (profileType == ScheduleType.Every)
            {
                resourceKey = "TriggerEveryIcon";
            }
            else if (profileType == ScheduleType.Weekly)
            {
                resourceKey = "TriggerWeeklyIcon";
            }

            // If nothing matched, the key keeps its initial value. TryFindResource returns null
            // rather than throwing for a key it cannot find.
            return Application.Current.TryFindResource(resourceKey);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
