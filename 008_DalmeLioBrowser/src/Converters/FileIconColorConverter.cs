/*
 * Looks up an icon color for an extension string through IconColors, one way only.
 */
using DalmeLio.Browser.Misc;
using System;
using System.Globalization;
using System.Windows.Data;

namespace DalmeLio.Browser.Converters {
    public class FileIconColorConverter : IValueConverter {
        public FileIconColorConverter( ) {
        }

        public object Convert( object value, Type targetType, object parameter, CultureInfo culture ) {
            // The value must be a string or null, because the cast throws on any other type.
            return IconColors.GetColor( ( string )value );
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture ) {
            // Conversion back yields null instead of throwing.
            return null;
        }
    }
}
