/*
 * Turns an account into a bitmap of its small logo, loaded from SmallLogoResourcePath as a URI.
 * Null gives null, and a value that is not an AccountBase throws an invalid cast.
 */
using System;
using System.Windows.Media.Imaging;
using DalmeLio.Core.Base;
using DalmeLio.Views.Converters;

namespace DalmeLio.Views.Converters
{
	public class AccountImageConverter : ValueConverterMarkupExtension<AccountImageConverter>
	{
		public AccountImageConverter() { }

		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
			value == null ? null : new BitmapImage(new Uri(((AccountBase)value).SmallLogoResourcePath));
	}
}
