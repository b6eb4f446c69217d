using System;
using System.Windows;
using System.Windows.Data;

namespace MusicPlayer.Converters
{
	/// <summary>
	/// Converts a TimeSpan duration to a formatted string "hh:mm:ss" or "mm:ss" depending on the duration value
	/// </summary>
	public class DurationToFormattedTimeConverter : IValueConverter
	{
		/// <summary>
		/// The format depends only on the Hours component. Any value that is not a TimeSpan,
		/// including null, yields an empty string.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is TimeSpan)
			{
				var span = (TimeSpan)value;
				string format = (span.Hours > 0) ? ResourceStrings.DecodeString(-427412220) : ResourceStrings.DecodeString(-427412105);
				return span.ToString(format);
			}
			return string.Empty;
		}

		/// <summary>
		/// Always throws, so this converter only works with one-way bindings.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException(ResourceStrings.DecodeString(-427412203));
		}
	}
}
