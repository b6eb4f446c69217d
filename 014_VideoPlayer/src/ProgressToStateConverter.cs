/*
 * Chooses one of three resources from a double, looked up through the element passed to the
 * constructor.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

internal sealed class ProgressToStateConverter : IValueConverter
{
    private readonly FrameworkElement _testBase;

    public ProgressToStateConverter(FrameworkElement element)
    {
        _testBase = element;
    }

    public object Convert(object value,
        Type targetType,
        object parameter, CultureInfo culture)
    {
        double dbl = (double)value;

        // A value of at most 0.01 picks the first key and one above 0.5 picks the second. Anything
        // between, such as 0.3 or exactly 0.5, falls to the third, and so does NaN, which fails
        // both tests.
        if (dbl <= 0.01)
            return _testBase.FindResource(StringDecryptor.GetString(689387564));

        if (dbl > 0.5)
            return _testBase.FindResource(StringDecryptor.GetString(689387576));

        return _testBase.FindResource(StringDecryptor.GetString(689387525))!;
    }

    public object ConvertBack(object value,
        Type targetType,
        object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
