/*
 * Only a boxed false gives Visible; true, null and non-bool values all give Collapsed, not
 * Visible.
 */
using System;
using System.Globalization;
using System.Windows;

namespace DalmeLio.Views.Converters
{
	public class BoolToVisibilityInvertedConverter : ValueConverterMarkupExtension<BoolToVisibilityInvertedConverter>
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is bool b && !b ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
