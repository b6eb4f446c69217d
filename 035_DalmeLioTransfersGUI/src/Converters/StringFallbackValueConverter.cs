/*
 * Passes a non-empty string through and otherwise returns the converter parameter, so a binding
 * can supply its own fallback text.
 */
using System;
using System.Globalization;

namespace DalmeLio.Transfers.GUI.Converters {
    public class StringFallbackValueConverter : System.Windows.Data.IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Values that are not strings count as empty and are also replaced by the parameter.
            return string.IsNullOrEmpty(value as string) ? parameter : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
    }
}
