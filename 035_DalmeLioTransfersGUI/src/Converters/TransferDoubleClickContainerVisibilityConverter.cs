/*
 * Shows the double-click container only for a ReadyForRetry transfer that has processed zero
 * lines.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DalmeLio.Transfers.Transfers;

namespace DalmeLio.Transfers.GUI.Converters
{
    public class TransferDoubleClickContainerVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            // Both values are cast directly, so the binding needs at least two values boxed
            // exactly as TransferState and int; null, unset or missing values throw.
            var state = (TransferState)values[0];
            var linesProcessed = (int)values[1];

            return state == TransferState.ReadyForRetry && linesProcessed == 0
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            return null;
        }
    }
}
