/*
 * Answers whether a percentage passes the threshold that the parameter string names, returning a
 * bool rather than a color.
 */
using System;
using System.Globalization;
using DalmeLio.Views.Converters;

namespace DalmeLio.Views.Dashboard
{
	public class ProgressBarColorConverter : ValueConverterMarkupExtension<ProgressBarColorConverter>
	{
		public ProgressBarColorConverter() { }

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var param = parameter as string;
			var percent = value as int?;

			if (param == "WarningOneThreshold")
			{
				// Above 90 for the first threshold. A null or non-int value compares false.
				if (percent > 90)
				{
					return true;
				}
			}

			if (param == "WarningTwoThreshold")
			{
				// Above 70 for the second threshold: 80 gives true here but false for the first.
				// Any other parameter gives false.
				if (percent > 70)
				{
					return true;
				}
			}           

			return false;
		}
	}
}
