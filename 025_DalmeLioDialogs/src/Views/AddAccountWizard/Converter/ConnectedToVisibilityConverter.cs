/*
 * Shows an element only when the connect state is Connected and collapses it for every other
 * state. The value is unboxed directly, so a null or non-ConnectState value throws; converting
 * back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;

namespace DalmeLio.Dialogs.Views.AddAccountWizard.Converter
{
	public class ConnectedToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType,
			object parameter, CultureInfo culture)
		{
			return (AuthBasePageViewModel.ConnectState)value == AuthBasePageViewModel.ConnectState.Connected
				? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType,
			object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
