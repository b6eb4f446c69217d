/*
 * Shows a scheduled transfer's manual badge only when the transfer is idle and launched manually.
 * Both facts come from two bound values.
 */
using DalmeLio.Models.ScheduledTransfer;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer.Converters
{
    public class ManualBadgeVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Index 0 must be the status and index 1 the launch type. A missing or mistyped entry
            // becomes null and fails its test.
            var profileStatus = values.ElementAtOrDefault(0) as ScheduledTransferStatus?;
            var loadType = values.ElementAtOrDefault(1) as LaunchType?;

            // Both must hold; for example, Paused with Manual collapses the badge.
            if (profileStatus == ScheduledTransferStatus.Idle && loadType == LaunchType.Manual)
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
