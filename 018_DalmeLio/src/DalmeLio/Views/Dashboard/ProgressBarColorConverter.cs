/*
 * Returns true when the bound int is above the threshold picked by the parameter: 90 for
 * "Localize", 70 for "Red". For example, 80 is true with "Red" and false with "Localize". Null or
 * non-int values give false.
 */
using System;
using DalmeLio.Views.Converters;

namespace DalmeLio.Views.Dashboard
{
	public class ProgressBarColorConverter : ValueConverterMarkupExtension<ProgressBarColorConverter>
	{
		public ProgressBarColorConverter() { }

		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var argument = parameter as string;
			var numericValue = value as int?;

			if (argument == "Localize" && numericValue > 90)
				return true;

			if (argument == "Red" && numericValue > 70)
				return true;

			return false;
		}
	}
}
