/*
 * Collapses content only for the common drive root while the second binding value is true. Every
 * other combination, including missing values, leaves the content visible.
 */
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using NeatView.Converters;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace DalmeLio.Browser.Converters {
    public class BrowserContentVisibilityConverter : MultiValueConverterMarkupExtension<BrowserContentVisibilityConverter> {
        public BrowserContentVisibilityConverter( ) { }

        public override object Convert( Object[] values, Type targetType, Object parameter, CultureInfo culture ) {
            BrowserItemViewModel value = values.ElementAtOrDefault(0) as BrowserItemViewModel;
            bool? keyboardDown = values.ElementAtOrDefault(1) as bool?;

            // All three conditions must hold. A keyboardDown of null or false keeps the root
            // visible.
            if( value != null && value.Type == StorageEntryType.DriveRoot && value.ID == AccountFileSystemEntry.CommonDriveRootID && keyboardDown == true ) {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }
    }
}
