/*
 * Maps a boxed true to Visible, and false, null or any non-bool value to Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;

namespace DalmeLio.Views.Converters
{
	public class BoolToVisibilityConverter : ValueConverterMarkupExtension<BoolToVisibilityConverter>
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is bool b && b ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
