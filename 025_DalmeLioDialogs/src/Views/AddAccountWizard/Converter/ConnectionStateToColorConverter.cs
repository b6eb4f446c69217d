/*
 * Maps a connect state to a brush. InProcess takes the TextMute80 application resource. Connected
 * and Failed take the two fixed brushes, which are parsed from hex strings once when the type
 * initializes. Any other state yields DependencyProperty.UnsetValue, so the binding falls back to
 * its default. FindResource throws if the key is missing, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;

namespace DalmeLio.Dialogs.Views.AddAccountWizard.Converter
{
	public class ConnectionStateToColorConverter : IValueConverter
	{
		public static readonly SolidColorBrush RedBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFD9001B");
		public static readonly SolidColorBrush GreenBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF5BB541");

		public object Convert(object value, Type targetType,
			object parameter, CultureInfo culture)
		{
			return (AuthBasePageViewModel.ConnectState)value switch
			{
				AuthBasePageViewModel.ConnectState.InProcess => Application.Current.FindResource("TextMute80"),
				AuthBasePageViewModel.ConnectState.Connected => GreenBrush,
				AuthBasePageViewModel.ConnectState.Failed => RedBrush,
				_ => DependencyProperty.UnsetValue
			};
		}

		public object ConvertBack(object value, Type targetType,
			object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
