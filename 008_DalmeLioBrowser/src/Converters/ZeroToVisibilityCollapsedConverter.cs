using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DalmeLio.Browser.Converters
{
	public class ZeroToVisibilityCollapsedConverter : IValueConverter
	{
		public ZeroToVisibilityCollapsedConverter()
		{
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is int count)
			{
				// Collapsed when the count is zero, as the name says; non-int values collapse too.
				return count == 0 ? Visibility.Collapsed : Visibility.Visible;
			}
			return Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
