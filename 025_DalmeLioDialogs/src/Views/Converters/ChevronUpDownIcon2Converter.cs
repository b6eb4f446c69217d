/*
 * Converts a bool to a chevron glyph resource: true gives the down chevron and false gives the up
 * chevron, the reverse of ChevronUpDownIcon3Converter. Any value that is not a bool, null
 * included, gives null.
 */
using System;
using System.Globalization;
using System.Windows;
using DalmeLio.Dialogs.Content;
using NeatView.Converters;

namespace DalmeLio.Dialogs.Views.Converters;

public class ChevronUpDownIcon2Converter : ValueConverterMarkupExtension<ChevronUpDownIcon2Converter>
{
	public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
	{
		bool isDown;
		if (value is bool boolValue)
		{
			isDown = boolValue;
		}
		else
		{
			return null;
		}
		if (!isDown)
		{
			return Application.Current.FindResource(ResourceKeys_Dialogs.GlyphChevronUp);
		}

		return Application.Current.FindResource(ResourceKeys_Dialogs.GlyphChevronDown);
	}
}
