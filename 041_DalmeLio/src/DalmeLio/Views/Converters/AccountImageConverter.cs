using System;
using System.Globalization;
using System.Windows.Media.Imaging;

namespace DalmeLio.Views.Converters
{
	public class AccountImageConverter : ValueConverterMarkupExtension<AccountImageConverter>
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
		// Null value gives a null path, and the Uri constructor then throws.
		return new BitmapImage(new Uri(((Core.Base.AccountBase)value)?.SmallLogoResourcePath));
		}
	}
}
