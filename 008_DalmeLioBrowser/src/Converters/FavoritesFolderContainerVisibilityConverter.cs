/*
 * Shows the favorites folder container only under an account root that has a favorites folder.
 * Both values must be browser item view models; anything else collapses the container.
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
    public class FavoritesFolderContainerVisibilityConverter : MultiValueConverterMarkupExtension<FavoritesFolderContainerVisibilityConverter> {
        public FavoritesFolderContainerVisibilityConverter() {
        }

        public override object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture) {
            BrowserItemViewModel rootItem = values.ElementAtOrDefault(0) as BrowserItemViewModel;
            BrowserItemViewModel favoritesFolder = values.ElementAtOrDefault(1) as BrowserItemViewModel;

            // This checks three conditions. A non-item value, any root other than an account root,
            // or a missing favorites folder each collapses the container.
            if(rootItem == null || rootItem.Type != StorageEntryType.AccountRoot || favoritesFolder == null) {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }
    }
}
