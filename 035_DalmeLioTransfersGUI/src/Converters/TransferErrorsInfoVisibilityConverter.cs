/*
 * Shows the error info whenever the bound error count is nonzero, so a negative count also shows
 * it.
 */
using System;
using System.Globalization;
using System.Windows;

namespace DalmeLio.Transfers.GUI.Converters {
    public class TransferErrorsInfoVisibilityConverter : System.Windows.Data.IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // The unboxing cast throws on null or on any value not boxed as an int.
            int errorCount = (int)value;

            return errorCount != 0
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
    }
}
