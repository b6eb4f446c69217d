/*
 * Gives the localized pause/resume tooltip text. It uses the same state test as the button style
 * converter, so the text matches the style shown: continue text for NotStarted or Paused, pause
 * text otherwise.
 */
using System;
using System.Globalization;
using DalmeLio.Core.Localization;
using DalmeLio.Transfers.Transfers;

namespace DalmeLio.Transfers.GUI.Converters {
    public class TransferWindowPauseResumeTitleConverter : System.Windows.Data.IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Unlike the as-cast converters, this cast throws when the bound value is null.
            var transferState = (TransferState) value;

            if (transferState == TransferState.NotStarted || transferState == TransferState.Paused)
                return Loc.Get("TransferManager_ContinueTransferTooltip"); //continue

            return Loc.Get("TransferManager_Pause"); //pause
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
    }
}
