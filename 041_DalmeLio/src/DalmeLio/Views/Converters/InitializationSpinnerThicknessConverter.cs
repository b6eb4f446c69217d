/*
 * Gives a spinner thickness of 6 for a boxed true, and 2 for false, null or any other value.
 */
using System;
using System.Globalization;

namespace DalmeLio.Views.Converters
{
	public class InitializationSpinnerThicknessConverter : ValueConverterMarkupExtension<InitializationSpinnerThicknessConverter>
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return (value as bool?) == true ? 6 : 2;
		}
	}
}
