using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using DalmeLio.Views.Converters;

namespace Views;

/// <summary>
/// Visible when the first value is set or the third value is true
/// </summary>
public sealed class VisibilityMultiConverter : MultiValueConverterMarkupExtension<VisibilityMultiConverter>
{
    public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Only the first and third values matter. A missing second value, or a short array, is
        // treated as null or false.
        if (values.ElementAtOrDefault(0) == null && values.ElementAtOrDefault(2) is not true)
            return Visibility.Collapsed;
        else
            return Visibility.Visible;
    }
}
