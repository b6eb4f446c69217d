/*
 * Maps true to Collapsed and false to Visible, the reverse of the usual boolean visibility
 * mapping; only one-way bindings work because ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DalmeLio.Transfers.GUI.Converters {
    public class BooleanToVisibilityInvertedConverter : IValueConverter {
        /// <summary>
        /// The direct cast throws when the bound value is null or not a bool.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            (bool) value ? Visibility.Collapsed : Visibility.Visible;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
