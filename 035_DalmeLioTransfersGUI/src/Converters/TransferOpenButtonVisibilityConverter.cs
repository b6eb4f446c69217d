/*
 * Shows the open button only when both the location-exists flag and the completed flag are true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DalmeLio.Transfers.GUI.Converters
{
    public class TransferOpenButtonVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The cast to bool? accepts null, which counts as false, but a value of another type,
            // such as an unset binding, throws InvalidCastException.
            bool? isLocationExists = (bool?)values[0];
            bool? isCompleted = (bool?)values[1];

            return isLocationExists == true && isCompleted == true
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
