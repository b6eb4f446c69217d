/*
 * Shows the manual badge for a folder notification only when it is idle and launched manually.
 * Both facts come from the two bound values.
 */
using DalmeLio.Models.FolderNotification;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DalmeLio.BackupSync.Views.FolderNotifications.Converters
{
    public class FolderNotificationManualBadgeVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding order matters: index 0 must be the status and index 1 the launch type. A
            // missing or mistyped entry becomes null and fails its test.
            var profileStatus = values.ElementAtOrDefault(0) as FolderNotificationStatus?;
            var loadType = values.ElementAtOrDefault(1) as FolderNotificationLaunchType?;

            // Both must hold; for example, InProgress with Manual, or Idle with a null launch
            // type, collapses the badge.
            if (profileStatus == FolderNotificationStatus.Idle && loadType == FolderNotificationLaunchType.Manual)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
