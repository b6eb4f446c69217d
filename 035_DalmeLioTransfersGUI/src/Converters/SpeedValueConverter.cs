/*
 * WPF binding converter that shows a transfer speed as a formatted string with an up-arrow in
 * front, and shows nothing when the speed is zero.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DalmeLio.Core.Misc;

namespace DalmeLio.Transfers.GUI.Converters
{
    public class SpeedValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast unboxes, so the bound value must be a boxed long; a zero speed gives an
            // empty string rather than a formatted speed.
            if ((long) value == 0)
                return string.Empty;

            return "↑ " + CommonHelper.FormatSpeed((long) value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
