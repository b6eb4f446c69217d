/*
 * Converts a bound value to a Visibility for WPF bindings, and can be used directly as a markup
 * extension.
 */
using System;
using System.Globalization;
using System.Windows;

using DalmeLio.Views.Converters;

public sealed class BoolToVisibilityConverter2 : ValueConverterMarkupExtension<BoolToVisibilityConverter2>
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only a boxed true shows the element. False, null or any non-bool value gives Hidden,
        // which keeps the element's layout space.
        return value is bool b && b ? Visibility.Visible : Visibility.Hidden;
    }
}
