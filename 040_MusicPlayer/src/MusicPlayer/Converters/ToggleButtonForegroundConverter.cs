/*
 * Maps a bool binding to a foreground: true gives Brushes.Blue; false, null or a non-bool gives
 * DependencyProperty.UnsetValue, leaving other value sources in effect.
 */
using NeatView.Converters;
using System;
using System.Windows.Media;
using System.Windows;

namespace MusicPlayer.Converters
{
	public class ToggleButtonForegroundConverter : ValueConverterMarkupExtension<ToggleButtonForegroundConverter>
	{
		public ToggleButtonForegroundConverter() { }
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!((value as bool?) ?? false)) return DependencyProperty.UnsetValue;
			else return Brushes.Blue;
		}
	}
}
