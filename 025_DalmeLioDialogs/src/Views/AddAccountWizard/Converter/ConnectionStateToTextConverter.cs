/*
 * Maps a connect state to a fixed English status line for InProcess, Connected and Failed, and to
 * an empty string for any other state. These texts are literals and are not passed through Loc;
 * converting back is unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;

namespace DalmeLio.Dialogs.Views.AddAccountWizard.Converter
{
	public class ConnectionStateToTextConverter : IValueConverter
	{
		public object Convert(object value, Type targetType,
			object parameter, CultureInfo culture)
		{
			return (AuthBasePageViewModel.ConnectState)value switch
			{
				AuthBasePageViewModel.ConnectState.InProcess => "Connecting...",
				AuthBasePageViewModel.ConnectState.Connected => "Connected",
				AuthBasePageViewModel.ConnectState.Failed => "Connection Failed!",
				_ => string.Empty
			};
		}

		public object ConvertBack(object value, Type targetType,
			object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
