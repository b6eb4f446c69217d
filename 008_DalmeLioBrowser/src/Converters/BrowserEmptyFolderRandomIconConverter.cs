/*
 * Picks a random empty-folder illustration from application resources each time a binding
 * evaluates.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DalmeLio.Browser.Converters {
    public class BrowserEmptyFolderRandomIconConverter : IValueConverter {
        public BrowserEmptyFolderRandomIconConverter( ) { }

        public object Convert( object value, Type targetType, object parameter, CultureInfo culture ) {
            // The upper bound of Next is exclusive, so the suffix runs from 1 to 10.
            // TryFindResource returns null when a name is missing.
            return Application.Current.TryFindResource( "BrowserEmptyFolderIcon" + new Random( ).Next( 1, 11 ) );
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture ) {
            throw new NotSupportedException( );
        }
    }
}
