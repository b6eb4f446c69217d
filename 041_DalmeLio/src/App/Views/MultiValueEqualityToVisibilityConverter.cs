/*
 * A multi-value converter that shows an element only when its first two bound values are equal.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using DalmeLio.Views.Converters;

namespace App.Views
{
    public class MultiValueEqualityToVisibilityConverter : MultiValueConverterMarkupExtension<MultiValueEqualityToVisibilityConverter>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Missing entries come back as null, so two missing values count as equal and produce
            // Visible. Object.Equals compares boxed values by value.
            var value1 = values.ElementAtOrDefault(0);
            var value2 = values.ElementAtOrDefault(1);

            return Equals(value1, value2)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }
}
