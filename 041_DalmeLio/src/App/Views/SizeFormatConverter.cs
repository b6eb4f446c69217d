/*
 * Formats a byte count for display, with reserved values for unknown and hidden sizes. The
 * conversion works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DalmeLio.Core.Misc;

namespace App.Views
{
    public class SizeFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed long for these unboxing casts to succeed. Zero shows "N/A"
            // and -1 shows nothing.
            if ((long)value == 0)
                return "N/A";

            if ((long)value == -1)
                return string.Empty;

            return CommonHelper.FormatSize((long)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
