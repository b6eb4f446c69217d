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
				// Shown only when the count is exactly zero, for an empty-state placeholder;
				// non-int values collapse.
				return count == 0 ? Visibility.Visible : Visibility.Collapsed;
			}
			return Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
