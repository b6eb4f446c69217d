/*
 * Shows a folder notification's in-progress badge only while the first bound value is the
 * InProgress status, and collapses it for every other input.
 */
using DalmeLio.Models.FolderNotification;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DalmeLio.BackupSync.Views.FolderNotifications.Converters
{
    public class FolderNotificationInProgressBadgeVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ElementAtOrDefault copes with an empty values array. The nullable cast gives null
            // for a missing or non-status entry, so the comparison is false and the badge
            // collapses.
            var folderNotificationStatus = values.ElementAtOrDefault(0) as FolderNotificationStatus?;

            return folderNotificationStatus == FolderNotificationStatus.InProgress
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
