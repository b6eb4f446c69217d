/*
 * Shows the more-details button only for Failed, Paused or NotStarted transfers; any other state
 * hides it.
 */
using System;
using System.Globalization;
using System.Windows;
using DalmeLio.Transfers.Transfers;
using NeatView.Converters;

namespace DalmeLio.Transfers.GUI.Converters
{
    public class MoreDetailsButtonVisibilityConverter : ValueConverterMarkupExtension<MoreDetailsButtonVisibilityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast yields null rather than throwing for null or a value of another type,
            // and null matches none of the states, so the result is Collapsed.
            var transferState = value as TransferState?;
            if (
                transferState == TransferState.Failed
                || transferState == TransferState.Paused
                || transferState == TransferState.NotStarted)
                    return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }
    }
}
