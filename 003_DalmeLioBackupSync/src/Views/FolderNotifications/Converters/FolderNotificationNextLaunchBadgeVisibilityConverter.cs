/*
 * Multi-value converter that decides whether a folder notification's next-launch badge shows,
 * using the status at index 0 and the launch type at index 1.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using DalmeLio.BackupSync.ViewModels.Backup;
using DalmeLio.Models.Backup;
using DalmeLio.Models.FolderNotification;
using DalmeLio.Translations;

namespace DalmeLio.BackupSync.Views.FolderNotifications.Converters
{
    public class
        FolderNotificationNextLaunchBadgeVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing or wrongly typed entry becomes null through ElementAtOrDefault and the
            // nullable cast, so the result is Collapsed rather than an exception.
            var status = values.ElementAtOrDefault(0) as FolderNotificationStatus?;
            var type = values.ElementAtOrDefault(1) as FolderNotificationLaunchType?;
            // Only an idle item with a daily launch type shows the badge.
            return status == FolderNotificationStatus.Idle && type == FolderNotificationLaunchType.Daily
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>
        /// Only one-way bindings are supported, so converting back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
