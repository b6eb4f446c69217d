/*
 * Formats a long byte count as a grouped whole number followed by "bytes". Any other value passes
 * through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DalmeLio.Browser.Converters
{
	public class SizeToFormattedStringConverter : IValueConverter
	{
		public SizeToFormattedStringConverter()
		{

		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is long l)
			{
				long size = (long)value;
				// n0 groups digits with no decimals using the current thread culture, not the
				// culture argument. For example, 1234567 becomes "1,234,567 bytes" under en-US.
				return String.Format("{0:n0} bytes", size);
			}
			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
