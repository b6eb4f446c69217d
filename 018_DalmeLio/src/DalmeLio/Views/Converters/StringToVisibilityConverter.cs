/*
 * Shows the element only for a non-empty string. Null, empty and non-string values collapse it,
 * while whitespace-only strings stay visible.
 */
using System;
using System.Windows;

namespace DalmeLio.Views.Converters
{
	public class StringToVisibilityConverter : ValueConverterMarkupExtension<StringToVisibilityConverter>
	{
		public StringToVisibilityConverter() { }

		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
			string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;
	}
}
