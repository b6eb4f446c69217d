/*
 * Converts a bool to a chevron glyph resource: true gives the up chevron and false gives the down
 * chevron, the reverse of ChevronUpDownIcon2Converter. Any value that is not a bool, null
 * included, gives null.
 */
using System;
using System.Globalization;
using System.Windows;
using DalmeLio.Dialogs.Content;
using NeatView.Converters;

namespace DalmeLio.Dialogs.Views.Converters;

public class ChevronUpDownIcon3Converter : ValueConverterMarkupExtension<ChevronUpDownIcon3Converter>
{
	public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
	{
		bool isUp;
		if (value is bool boolValue)
		{
			isUp = boolValue;
		}
		else
		{
			return null;
		}
		if (!isUp)
		{
			return Application.Current.FindResource(ResourceKeys_Dialogs.GlyphChevronDown);
		}

		return Application.Current.FindResource(ResourceKeys_Dialogs.GlyphChevronUp);
	}
}
