/*
 * Picks one of two resources for a bool binding, looking each key up with FindResource from the
 * element given at construction.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

internal sealed class BoolToThemeResourceConverter : IValueConverter
{
    private readonly FrameworkElement _testBase;

    public BoolToThemeResourceConverter(FrameworkElement element)
    {
        _testBase = element;
    }

    public object Convert(object value,
        Type targetType,
        object parameter, CultureInfo culture)
    {
        // The value is unboxed as bool, so a null or non-bool source throws, and FindResource
        // throws when a key is absent.
        return ((bool)value ? _testBase.FindResource(StringDecryptor.GetString(689387754)) : _testBase.FindResource(StringDecryptor.GetString(689387763)))!;
    }

    public object ConvertBack(object value,
        Type targetType,
        object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
