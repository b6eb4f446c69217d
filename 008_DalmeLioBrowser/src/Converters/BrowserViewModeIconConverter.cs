/*
 * Maps a KnownView value to its toolbar icon by calling FlatIcon.Get with a fixed path, so each
 * conversion creates its own icon. Views with no listed icon give null, and conversion back is not
 * supported.
 */
using DalmeLio.Browser.Browser;
using NeatView.Controls;
using System;
using System.Globalization;
using System.Windows.Data;

namespace DalmeLio.Browser.Converters {
    public class BrowserViewModeIconConverter : IValueConverter {
        public BrowserViewModeIconConverter( ) { }

        public object Convert( object value, Type targetType, object parameter, CultureInfo culture ) {
            // The unboxing cast requires a KnownView value; null or another type throws before the
            // switch runs.
            switch( ( KnownView ) value ) {
                case KnownView.Details:
                    return FlatIcon.Get( "Icons/detailsView" );
                case KnownView.Icons:
                    return FlatIcon.Get( "Icons/iconsView" );
                case KnownView.Preview:
                    return FlatIcon.Get( "Icons/previewView" );
                default:
                    return null;
            }
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture ) {
            throw new NotSupportedException( );
        }
    }
}
