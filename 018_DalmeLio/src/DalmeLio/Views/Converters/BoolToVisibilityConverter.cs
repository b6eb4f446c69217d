/*
 * Maps true to Visible, while false, null and any non-bool value give Collapsed, which removes the
 * element from layout.
 */
using System;
using System.Windows;

namespace DalmeLio.Views.Converters
{
	public class BoolToVisibilityConverter : ValueConverterMarkupExtension<BoolToVisibilityConverter>
	{
		public BoolToVisibilityConverter() { }

		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
			value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;
	}
}
