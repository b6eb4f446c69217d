/*
 * Multi-value converter that shows the manual badge only for a paused backup whose launch type is
 * Manual, and collapses it otherwise.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using DalmeLio.BackupSync.ViewModels.Backup;
using DalmeLio.Models.Backup;
using DalmeLio.Translations;
using System.Windows;

namespace DalmeLio.BackupSync.Views.Backup.Converters
{
    public class ManualBadgeVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing or wrongly typed value becomes null through ElementAtOrDefault and the
            // nullable cast.
            var status = values.ElementAtOrDefault(0) as BackupStatus?;
            var launchType = values.ElementAtOrDefault(1) as LaunchType?;

            // Both conditions must hold: a paused scheduled backup, or either input being null,
            // yields Collapsed.
            var visible = status == BackupStatus.Paused && launchType == LaunchType.Manual;
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
