/*
 * Uses the same three states as the more-details button converter: NotStarted, Failed and Paused
 * show the pause/resume button, and every other state collapses it.
 */
using System;
using System.Globalization;
using System.Windows;
using DalmeLio.Transfers.Transfers;
using NeatView.Converters;

namespace DalmeLio.Transfers.GUI.Converters
{
    public class PauseResumeButtonVisibilityConverter : ValueConverterMarkupExtension<PauseResumeButtonVisibilityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-TransferState value becomes null through the as-cast and falls through
            // to Collapsed without throwing.
            var transferState = value as TransferState?;
            if (
                    transferState == TransferState.NotStarted
                    || transferState == TransferState.Failed
                    || transferState == TransferState.Paused
                    )
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }
    }
}
