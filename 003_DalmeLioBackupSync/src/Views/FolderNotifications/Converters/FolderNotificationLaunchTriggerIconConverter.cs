/*
 * Chooses a folder notification's trigger icon from two bound values, the launch type first and
 * the schedule type second. A Manual launch outranks any schedule. Otherwise the Daily, Every or
 * Weekly schedule picks its icon, and the chosen key is looked up in application resources.
 */
using DalmeLio.Models.FolderNotification;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DalmeLio.BackupSync.Views.FolderNotifications.Converters
{
    public class FolderNotificationLaunchTriggerIconConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing or wrongly typed entry becomes null, which matches none of the branches
            // below.
            var loadType = values.ElementAtOrDefault(0) as FolderNotificationLaunchType?;
            var profileType = values.ElementAtOrDefault(1) as FolderNotificationScheduleType?;

            var resourceKey = "";

            // Checked before any schedule, so Manual with Weekly still gives TriggerManualIcon.
            if (loadType == FolderNotificationLaunchType.Manual)
            {
                resourceKey = "TriggerManualIcon";
            }
            else if (profileType == FolderNotificationScheduleType.Daily)
            {
                resourceKey = "TriggerDailyIcon";
            }
            else if (profileType == FolderNotificationScheduleType.Every)
            {
                resourceKey = "TriggerEveryIcon";
            }
            else if (profileType == FolderNotificationScheduleType.Weekly)
            {
                resourceKey = "TriggerWeeklyIcon";
            }

            // When no branch matched, resourceKey keeps its initial value. TryFindResource returns
            // null instead of throwing when a key is not found.
            return Application.Current.TryFindResource(resourceKey);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
