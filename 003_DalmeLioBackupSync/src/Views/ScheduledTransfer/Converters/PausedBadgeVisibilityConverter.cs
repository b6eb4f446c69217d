/*
 * Shows a scheduled transfer's paused badge only when the first bound value is the Paused status.
 */
using DalmeLio.Models.ScheduledTransfer;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer.Converters
{
    public class PausedBadgeVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An empty array, a null entry or a non-status value becomes null. That makes the
            // comparison false, and the badge collapses.
            var profileStatus = values.ElementAtOrDefault(0) as ScheduledTransferStatus?;
            return profileStatus == ScheduledTransferStatus.Paused
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
