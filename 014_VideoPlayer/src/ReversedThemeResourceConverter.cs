/*
 * Maps a bool to one of two resources, using the same ids as InvertedThemeResourceConverter but
 * swapped.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

internal sealed class ReversedThemeResourceConverter : IValueConverter
{
    private readonly FrameworkElement _testBase;

    public ReversedThemeResourceConverter(FrameworkElement element)
    {
        _testBase = element;
    }

    public object Convert(object value,
        Type targetType,
        object parameter, CultureInfo culture)
    {
        // True picks id 689387675 and false picks 689387740. A null or non-bool value throws on
        // unboxing.
        return ((bool)value ? _testBase.FindResource(StringDecryptor.GetString(689387675)) : _testBase.FindResource(StringDecryptor.GetString(689387740))) !;
    }

    public object ConvertBack(object value,
        Type targetType,
        object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
