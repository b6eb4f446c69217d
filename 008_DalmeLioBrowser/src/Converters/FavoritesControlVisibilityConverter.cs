/*
 * Shows the favorites control only when the first value is exactly true and the second is exactly
 * false.
 */
using NeatView.Converters;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace DalmeLio.Browser.Converters {
    public class FavoritesControlVisibilityConverter : MultiValueConverterMarkupExtension<FavoritesControlVisibilityConverter> {
        public FavoritesControlVisibilityConverter() {
        }

        public override object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture) {
            var hasBeenViewed = values.ElementAtOrDefault(0) as bool?;
            var isAccount = values.ElementAtOrDefault(1) as bool?;

            // A missing or null value collapses the control, so isAccount must be explicitly
            // false.
            return hasBeenViewed == true && isAccount == false ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
