/*
 * Maps a bool to one of two resources found from the given element. ReversedThemeResourceConverter
 * uses the same two ids in the opposite order.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

internal sealed class InvertedThemeResourceConverter : IValueConverter
{
    private readonly FrameworkElement _testBase;

    public InvertedThemeResourceConverter(FrameworkElement element)
    {
        _testBase = element;
    }

    public object Convert(object value,
        Type targetType,
        object parameter, CultureInfo culture)
    {
        // True picks id 689387740 and false picks 689387675. Unboxing throws on null, and
        // FindResource throws when a key is absent.
        return ((bool)value ? _testBase.FindResource(StringDecryptor.GetString(689387740)) : _testBase.FindResource(StringDecryptor.GetString(689387675))) !;
    }

    public object ConvertBack(object value,
        Type targetType,
        object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
