/*
 * Turns a byte count into display text: 0 reads "Not found", -1 gives an empty string, and any
 * other value goes to CommonHelper.FormatSize.
 */
using DalmeLio.Core.Misc;
using System;
using System.Globalization;
using System.Windows.Data;

namespace DalmeLio.Browser.Converters
{
	public class SizeToUserFriendlyStringConverter : IValueConverter
	{
		public SizeToUserFriendlyStringConverter()
		{
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Each check unboxes the value as long, so the bound property must be a long.
			if ((long)value == 0)
				return "Not found";

			if ((long)value == -1)
				return String.Empty;

			return CommonHelper.FormatSize((long)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
