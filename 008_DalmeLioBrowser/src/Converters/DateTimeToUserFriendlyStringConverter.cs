/*
 * Formats a DateTime through CommonHelper.FormatDate for display and gives an empty string for any
 * other value; conversion back is not supported.
 */
using DalmeLio.Core.Misc;
using System;
using System.Globalization;
using System.Windows.Data;

namespace DalmeLio.Browser.Converters {
    public class DateTimeToUserFriendlyStringConverter : IValueConverter {
        public DateTimeToUserFriendlyStringConverter( ) { }

        public object Convert( object value, Type targetType, object parameter, CultureInfo culture ) {
            if( value is DateTime ) {
                DateTime date = (DateTime)value;
                return CommonHelper.FormatDate( date );
            }

            // Null and non-DateTime values show nothing rather than failing.
            return string.Empty;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture ) {
            throw new NotSupportedException( );
        }
    }
}
