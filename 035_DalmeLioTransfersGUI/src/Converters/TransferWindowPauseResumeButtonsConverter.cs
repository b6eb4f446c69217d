/*
 * Chooses the pause/resume button style for the transfer window: the continue style for NotStarted
 * or Paused transfers, and the pause style for every other state.
 */
using System;
using System.Globalization;
using System.Windows;
using DalmeLio.Transfers.Transfers;

namespace DalmeLio.Transfers.GUI.Converters {
    public class TransferWindowPauseResumeButtonsConverter : System.Windows.Data.IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // The direct cast throws on null or on a value that is not a TransferState.
            var transferState = (TransferState) value;
            
            if (transferState == TransferState.NotStarted || transferState == TransferState.Paused)
                return Application.Current.FindResource("continue_btn_style");
           
            return Application.Current.FindResource("pause_btn_style");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
    }
}
