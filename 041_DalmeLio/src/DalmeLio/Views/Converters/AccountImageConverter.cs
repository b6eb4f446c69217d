/*
 * Turns an account into a bitmap loaded from its small logo path, for display in the view.
 */
using System;
using System.Globalization;
using System.Windows.Media.Imaging;

namespace DalmeLio.Views.Converters
{
	public class AccountImageConverter : ValueConverterMarkupExtension<AccountImageConverter>
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
		// Null value or missing path gives no image.
		var path = ((Core.Base.AccountBase)value)?.SmallLogoResourcePath;
		if (string.IsNullOrEmpty(path))
			return null;
		// The path must form an absolute URI, because the Uri constructor throws on a relative
		// string.
		return new BitmapImage(new Uri(path));
		}
	}
}
