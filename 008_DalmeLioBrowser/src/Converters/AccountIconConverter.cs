/*
 * Turns an account into its small logo bitmap for binding. It returns null for a value that is not
 * an account, for an account with no logo path, and for an account of unknown type. Bitmaps are
 * frozen and cached per path in a static dictionary, so every binding with the same path shares
 * one image.
 */
using DalmeLio.Core.Base;
using NeatView.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media.Imaging;

namespace DalmeLio.Browser.Converters {
    public class AccountIconConverter : ValueConverterMarkupExtension<AccountIconConverter> {
        private static readonly Dictionary<string, BitmapImage> s_iconsCache = new( );

        public AccountIconConverter( ) { }

        public override object Convert( object value, Type targetType, object parameter, CultureInfo culture ) {
            if( value is not AccountBase account || account.SmallLogoResourcePath is null || ( account is not null && account.AccountType is ServiceAccountType.Unknown ) ) {
                return null;
            }

            string path = account.SmallLogoResourcePath;

            // The cache is filled on first use. The path must be an absolute URI, because new Uri
            // throws on a relative string.
            if( !s_iconsCache.TryGetValue( path, out BitmapImage image ) ) {
                image = new BitmapImage( new Uri( path ) );
                image.Freeze( );
                s_iconsCache[path] = image;
            }

            return image;
        }
    }
}
