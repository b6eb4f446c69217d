/*
 * Turns a non-empty string into a bitmap whose absolute URI joins a looked-up prefix, the
 * lowercased string and ".png"; null, empty or non-string input, or any failure while building the
 * image, gives null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using DalmeLio.Views.Converters;

namespace Views;

/// <summary>
/// Converts a type string to an image
/// </summary>
public sealed class IconPathConverter : ValueConverterMarkupExtension<IconPathConverter>
{
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string type && string.IsNullOrEmpty(type) == false)
        {
            try
            {
                // Lowercasing makes "Zip" and "zip" load the same file.
                return new BitmapImage(new Uri(StringTable.Lookup(-1905631910) + type.ToLowerInvariant() + ".png", UriKind.Absolute));
            }
            catch
            {
                return null;
            }
        }

        return null;
    }
}
