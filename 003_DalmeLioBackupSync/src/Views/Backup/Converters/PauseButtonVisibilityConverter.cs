using System;
using System.Globalization;
using System.Windows;
using DalmeLio.Models.Backup;
using NeatView.Converters;

namespace DalmeLio.BackupSync.Views.Backup.Converters
{
    /// <summary>
    /// Hides the pause button for a manually configured launch.
    /// </summary>
    public class PauseButtonVisibilityConverter : ValueConverterMarkupExtension<PauseButtonVisibilityConverter>
    {
        public override object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // A null or non-LaunchType value falls through to Visible; only an explicit
            // Manual hides the button.
            var launchType = value as LaunchType?;
            return launchType == LaunchType.Manual ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
