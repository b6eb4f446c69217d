/*
 * WPF binding converter that shows a remaining time as hours, minutes and seconds, or an infinity
 * sign when no time is given.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DalmeLio.Transfers.GUI.Converters
{
    public class TransferRemainingTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a TimeSpan, null included, gives the infinity sign; for
            // example, a span of 1 hour 2 minutes 3 seconds becomes 01:02:03.
            return (value as TimeSpan?)?.ToString(@"hh\:mm\:ss") ?? @"∞";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
