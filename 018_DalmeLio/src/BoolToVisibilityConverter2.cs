/*
 * Maps a bool to Visibility, showing only a true boolean; false, null or any non-bool value
 * becomes Hidden, not Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using DalmeLio.Views.Converters;

public sealed class BoolToVisibilityConverter2 : ValueConverterMarkupExtension<BoolToVisibilityConverter2>
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is bool && (bool)value ? Visibility.Visible : Visibility.Hidden;
    }
}
