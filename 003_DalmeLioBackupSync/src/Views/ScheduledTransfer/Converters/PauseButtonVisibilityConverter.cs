/*
 * Hides the pause button for manually launched transfers and shows it for every other bound value.
 */
using DalmeLio.Models.ScheduledTransfer;
using NeatView.Converters;
using System;
using System.Windows;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer.Converters
{
    public class PauseButtonVisibilityConverter : ValueConverterMarkupExtension<PauseButtonVisibilityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or a non-LaunchType value compares unequal to Manual, so the button stays
            // visible.
            var loadType = value as LaunchType?;
            return loadType == LaunchType.Manual
                ? Visibility.Collapsed
                : Visibility.Visible;
        }
    }
}
