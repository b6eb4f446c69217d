/*
 * Disables a button when the bound value is a BrowserDialogItemViewModel or a subclass of it. Any
 * other value, null included, enables it.
 */
using DalmeLio.Browser.Item;
using NeatView.Converters;
using System;
using System.Globalization;

namespace DalmeLio.Browser.Converters
{
	public class ViewModelButtonEnabledConverter : ValueConverterMarkupExtension<ViewModelButtonEnabledConverter>
	{
		public ViewModelButtonEnabledConverter()
		{

		}

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is BrowserDialogItemViewModel)
				return false;

			return true;
		}
	}
}
