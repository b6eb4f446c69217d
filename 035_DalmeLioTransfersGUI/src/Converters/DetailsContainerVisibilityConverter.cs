/*
 * Multi-binding converter that shows the details container only when the first value is a
 * NotStarted, Failed or Paused transfer state and the second value is true.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using DalmeLio.Transfers.Transfers;

namespace DalmeLio.Transfers.GUI.Converters {
    public class DetailsContainerVisibilityConverter : IMultiValueConverter {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            // ElementAtOrDefault and the as-casts turn a missing or mistyped value into null,
            // which never matches, so too few values give Collapsed instead of an exception.
            var transferState = values.ElementAtOrDefault(0) as TransferState?;
            var showDetailsContainer = values.ElementAtOrDefault(1) as bool?;

            if (
                (transferState == TransferState.NotStarted
                || transferState == TransferState.Failed 
                || transferState == TransferState.Paused) 
                    && showDetailsContainer == true)
                        return Visibility.Visible;
            
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Returning null writes nothing back to the binding sources.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => null;
    }
}
