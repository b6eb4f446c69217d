using System;
using System.Windows;
using System.Windows.Media.Imaging;
using DalmeLio.Recording.Core;
using DalmeLio.Recording.Misc;
using DalmeLio.Recording.Models;
using DalmeLio.Recording.ViewModels;
using NeatView.Misc;
using NeatView.Views;

namespace DalmeLio.Recording
{
	/// <summary>
	/// The recorder application: one window (a NeatView Dialog showing MainDialogViewModel); the
	/// process ends when it closes.
	/// </summary>
	public class App : Application
	{
		readonly string _payload;

		public App(string payload)
		{
			_payload = payload ?? string.Empty;
			ShutdownMode = ShutdownMode.OnMainWindowClose;
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			NeatLoc.Set(RecorderTexts.Instance);

			// The argument is either a capture mode to start at once or the skin DalmeLio runs with.
			RecordingMode? startMode = null;
			if (Enum.TryParse(_payload, true, out RecordingMode mode) && Enum.IsDefined(typeof(RecordingMode), mode))
				startMode = mode;
			AppSkin.Current.ChangeSkin(startMode == null && _payload.Length > 0 ? _payload : null);

			var viewModel = new MainDialogViewModel { StartMode = startMode };
			var window = new Dialog(viewModel)
			{
				Icon = new BitmapImage(new Uri("pack://application:,,,/Resources/icon.ico", UriKind.RelativeOrAbsolute))
			};
			// Set before the window shows: the view model's OnLoaded already uses it.
			viewModel.MainDialog = window;
			MainWindow = window;
			window.Show();

			// The message window exists once the main window is shown; later recorder starts reach
			// this one through it.
			InstanceGate.Listen(window.MsgWnd, viewModel.HandleInstanceRequest);
		}
	}
}
