/*
 * Shows an element only when the bound value is a positive int.
 */
using System;
using System.Globalization;
using System.Windows;
using NeatView.Converters;

namespace DalmeLio.Transfers.GUI.Converters
{
    public class FailedFilesCountVisibilityConverter : ValueConverterMarkupExtension<FailedFilesCountVisibilityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var number = value as int?;
            // In C#, comparing a null int? with > gives false, so null, non-int, zero and negative
            // values all give Collapsed.
            return number > 0
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }
}
