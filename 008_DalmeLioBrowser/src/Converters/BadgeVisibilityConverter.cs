/*
 * Shows a badge only for a positive count. Casting with "as int?" gives null for non-int input,
 * and a lifted comparison with null is false, so null, zero and negative counts all collapse the
 * badge.
 */
using NeatView.Converters;
using System;
using System.Globalization;
using System.Windows;

namespace DalmeLio.Browser.Converters {
    public class BadgeVisibilityConverter : ValueConverterMarkupExtension<BadgeVisibilityConverter> {
        public BadgeVisibilityConverter( ) { }

        public override object Convert( object value, Type targetType, object parameter, CultureInfo culture ) {
            int? count = value as int?;

            return ( count > 0 ) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
