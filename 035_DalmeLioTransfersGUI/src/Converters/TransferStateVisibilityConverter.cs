/*
 * Shows the element when the bound transfer state equals the state passed as the converter
 * parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using NeatView.Converters;
using DalmeLio.Transfers.Transfers;

namespace DalmeLio.Transfers.GUI.Converters {
    public class TransferStateVisibilityConverter : ValueConverterMarkupExtension<TransferStateVisibilityConverter> {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            TransferState? state = value as TransferState?;
            // A parameter given as plain text instead of a TransferState becomes null here; if the
            // value is also null, the two compare equal and the result is Visible.
            TransferState? paramState = parameter as TransferState?;

            return state == paramState
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }
}
