/*
 * Maps false to Visible, while true, null and non-bool values all give Collapsed, so a missing
 * value hides the element.
 */
using System;
using System.Windows;

namespace DalmeLio.Views.Converters
{
	public class BoolToVisibilityInvertedConverter : ValueConverterMarkupExtension<BoolToVisibilityInvertedConverter>
	{
		public BoolToVisibilityInvertedConverter() { }

		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
			value is bool && !(bool)value ? Visibility.Visible : Visibility.Collapsed;
	}
}
