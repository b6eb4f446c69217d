/*
 * Two one-way multi-value converters decide badge visibility from backup state: the first binding
 * value is the BackupStatus and the second is the next launch's LaunchType. A missing or wrongly
 * typed value becomes null and never matches, so the badge collapses. ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using DalmeLio.Models.Backup;
using NeatView.Converters;

namespace DalmeLio.BackupSync.Views.Backup.Converters
{
    /// <summary>
    /// Shows the schedule badge while the backup is ready and its next
    /// launch comes from the schedule.
    /// </summary>
    public class NextLaunchBadgeVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // ElementAtOrDefault gives null for a short array, and the nullable cast gives null
            // for a value of another type, such as an unset binding.
            var status = values.ElementAtOrDefault(0) as BackupStatus?;
            var nextLaunchedBy = values.ElementAtOrDefault(1) as LaunchType?;

            // For example, Ready with Schedule gives Visible, while Ready with Manual, or Paused
            // with Schedule, gives Collapsed.
            return status == BackupStatus.Ready
                   && nextLaunchedBy == LaunchType.Schedule
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shows the PAUSED pill on a paused backup.
    /// </summary>
    public class PausedBadgeVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var status = values.ElementAtOrDefault(0) as BackupStatus?;
            // Only the first value is read, and any status other than Paused collapses the pill.
            return status == BackupStatus.Paused ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
