/*
 * Chooses the progress bar brush from the transfer state. Cancelling and Failed get fixed colors,
 * Transferring takes a brush from the application resources, and every other state gets a fixed
 * default color.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using DalmeLio.Transfers.Transfers;
using NeatView.Converters;

namespace DalmeLio.Transfers.GUI.Converters {
    public class TransferWindowProgressBarColorConverter : System.Windows.Data.IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // The direct cast throws on null or on a value that is not a TransferState.
            var transferState = (TransferState) value;

            // The hex strings are in ARGB order, so the leading FF means full opacity; each call
            // parses a new brush.
            switch (transferState) {
                case TransferState.Cancelling:
                    //yellow
                    return new BrushConverter().ConvertFromString("#FFFFC107") as SolidColorBrush;
                case TransferState.Failed:
                    //red
                    return new BrushConverter().ConvertFromString("#FFDF1135") as SolidColorBrush;
                case TransferState.Transferring:
                    //blue-green
                    return (SolidColorBrush) Application.Current.FindResource("flatButtonForeground");
                default:
                    //blue
                    return new BrushConverter().ConvertFromString("#FF3152B3") as SolidColorBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
    }
}
