/*
 * Multi-value converter that collapses the element when the first bound value is null or no values
 * are supplied, and shows it otherwise.
 */
using System;
using System.Linq;
using System.Windows;

namespace App.Views
{
    public sealed class NullToVisibilityConverter: DalmeLio.Views.Converters.MultiValueConverterMarkupExtension<NullToVisibilityConverter>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return values.ElementAtOrDefault(0) == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
