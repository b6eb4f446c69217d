/*
 * Gives a spinner size of 70 for a boxed true, and 32 for false, null or any other value.
 */
using System;
using System.Globalization;

namespace DalmeLio.Views.Converters
{
	public class InitializationSpinnerSizeConverter : ValueConverterMarkupExtension<InitializationSpinnerSizeConverter>
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return (value as bool?) == true ? 70 : 32;
		}
	}
}
