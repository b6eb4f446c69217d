/*
 * Settings page view model for Google Drive. It supplies a localized title, a 16-pixel icon from
 * an embedded resource and a chunked-transfer toggle that reads and writes the stored settings.
 */
using DalmeLio.Core.Localization;
using DalmeLio.Dialogs.ViewModels;
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight;

namespace GoogleDrive.Settings
{
	public class StorageSettingsPage : SettingsPageDialogViewModel<StorageSettingsPageView, GoogleDriveSettings>
	{
		public override string Title
		{
			get { return Loc.Get("GoogleDrive"); }
		}

		public override object Icon
		{
			get
			{
				try
				{
					return new Image
					{
						Width = 16,
						Height = 16,
						Source = new BitmapImage(new Uri("pack://application:,,,/GoogleDrive.FS;component/Resources/google-drive.ico", UriKind.Absolute)),
					};
				}
				catch
				{
					// If the image resource can't be loaded, the page shows no icon instead of
					// throwing.
					return null;
				}
			}
		}

		public bool ChunkedTransfersEnabled
		{
			get { return Settings.ChunkedTransfersEnabled; }
			set
			{
				// The settings object raises its own notification. This one refreshes bindings on
				// the page itself.
				Settings.ChunkedTransfersEnabled = value;
				RaisePropertyChanged(() => ChunkedTransfersEnabled);
			}
		}
	}
}
