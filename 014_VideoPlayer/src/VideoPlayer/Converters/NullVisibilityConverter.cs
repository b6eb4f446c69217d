/*
 * Collapses an element when its bound value is null, and shows it for any other value, including
 * false or an empty string.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace VideoPlayer.Converters;

public class NullVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value == null ? Visibility.Collapsed : Visibility.Visible;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
