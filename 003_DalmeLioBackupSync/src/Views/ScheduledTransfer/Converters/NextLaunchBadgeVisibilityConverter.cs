/*
 * Shows a scheduled transfer's next-launch badge only when it is idle and launched by a timer.
 * Both facts come from two ordered bound values.
 */
using DalmeLio.Models.ScheduledTransfer;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer.Converters
{
    public class NextLaunchBadgeVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Status at index 0, launch type at index 1. A missing or mistyped entry becomes null
            // and fails its comparison.
            var profileStatus = values.ElementAtOrDefault(0) as ScheduledTransferStatus?;
            var loadType = values.ElementAtOrDefault(1) as LaunchType?;
            // Both must hold; for example, Idle with Manual collapses the badge.
            if (profileStatus == ScheduledTransferStatus.Idle && loadType == LaunchType.Timer)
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
