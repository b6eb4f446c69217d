/*
 * Returns 128 when the bound value is a boxed true and 48 otherwise, which includes null and
 * non-bool input.
 */
using System;
using DalmeLio.Views.Converters;

namespace DalmeLio.Views.Converters
{
	public class InitializationSpinnerSizeConverter : ValueConverterMarkupExtension<InitializationSpinnerSizeConverter>
	{
		public InitializationSpinnerSizeConverter() { }

			public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => 
				(value as bool?) == true ? 128 : 48;
	}
}
