/*
 * Maps a refreshing flag and a loading flag to visibility, where the parameter text selects the
 * element. AnimateBar is visible while either flag is set, EmptyFolderLabel is visible only when
 * neither is set, and any other parameter gives Hidden.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DalmeLio.Browser.Converters {
    public class BrowserBussyConverter : IMultiValueConverter {
        public BrowserBussyConverter( ) { }

        public object Convert( object[] values, Type targetType, object parameter, CultureInfo culture ) {
            // At least two values are required. A missing binding value or any other non-bool
            // value counts as false.
            bool refreshing = ( values[0] as bool? ) == true;
            bool loading = ( values[1] as bool? ) == true;

            // The parameter must be non-null, because ToString is called on it directly.
            if( parameter.ToString( ) == "AnimateBar" ) {
                return ( refreshing || loading ) ? Visibility.Visible : Visibility.Hidden;
            }

            if( parameter.ToString( ) == "EmptyFolderLabel" ) {
                return !refreshing && !loading ? Visibility.Visible : Visibility.Hidden;
            }

            return Visibility.Hidden;
        }

        public object[] ConvertBack( object value, Type[] targetTypes, object parameter, CultureInfo culture ) {
            throw new NotSupportedException( );
        }
    }
}
