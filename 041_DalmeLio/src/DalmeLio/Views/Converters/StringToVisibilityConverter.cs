using System;
using System.Globalization;
using System.Windows;

namespace DalmeLio.Views.Converters
{
	public class StringToVisibilityConverter : ValueConverterMarkupExtension<StringToVisibilityConverter>
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null, empty and non-string values collapse; a whitespace-only string still counts as
			// visible.
			return string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;
		}
	}
}
