/*
 * Turns a bound double into a Thickness with only the top side set, so 12.0 gives (0,12,0,0).
 * Non-double input gives a zero Thickness.
 */
using NeatView.Converters;
using System;
using System.Globalization;
using System.Windows;

namespace DalmeLio.Browser.Converters
{
	public class TreeViewItemTopMarginConverter : ValueConverterMarkupExtension<TreeViewItemTopMarginConverter>
	{
		public TreeViewItemTopMarginConverter()
		{

		}

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double val;

			if (value is double d)
				val = d;
			else
				return new Thickness(0);

			return new Thickness(0, val, 0, 0);
		}
	}
}
