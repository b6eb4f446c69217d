/*
 * Exposes the transfer settings as bindable properties for the transfers settings page. Each
 * getter reads the SettingsTransfers object, and each setter writes to it and then raises its own
 * change notification. Two commands open folder pickers and store the chosen paths through the
 * same setters, so the view updates. Chunk size is the one setting that is checked before it is
 * stored.
 */
using System.Windows.Input;
using App.Views;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Misc;
using Microsoft.WindowsAPICodePack.Dialogs;
using NeatView.Controls;
using NeatView.Misc;

namespace DalmeLio.ViewModels.Settings
{
	public class TransferSettingsVm : SettingsPageDialogViewModel<TransferSettingsView, SettingsTransfers>
	{
		public TransferSettingsVm()
		{
		}

		public override string Title => Loc.Get("IDS_SETTINGS_TRANSFERS");

		public override object Icon => FlatIcon.Get("TransferOutline");

		/// <summary>
		/// A new command is built on every read, and each one opens a folder picker for the
		/// download location.
		/// </summary>
		public ICommand ChangeDownloadLocationCommand => new DelegateCommand(OnChangeDownloadLocation);

		public ICommand ChangeTempFolderPathCommand => new DelegateCommand(OnChangeTempFolderPath);
		
		public TempFolderType TempFolderType
		{
			get => Settings.TempFolderType;
			set
			{
				Settings.TempFolderType = value;
				RaisePropertyChanged(() => TempFolderType);
				// IsCustomFolder is derived from this value, so it must be notified too, or views
				// bound to it keep a stale state.
				RaisePropertyChanged(() => IsCustomFolder);
			}
		}

		/// <summary>
		/// True only for Custom, which a view can use to enable the custom temp path.
		/// </summary>
		public bool IsCustomFolder => TempFolderType == TempFolderType.Custom;

		public string TempFolderPath
		{
			get => Settings.TempFolderPath;
			set
			{
				Settings.TempFolderPath = value;
				RaisePropertyChanged(() => TempFolderPath);
			}
		}

		/// <summary>
		/// Cancelling the picker leaves the path unchanged. No initial directory is set, so the
		/// picker chooses its own.
		/// </summary>
		void OnChangeTempFolderPath()
		{
			var dialog = new CommonOpenFileDialog
			{
				IsFolderPicker = true,
				Title = Loc.Get("IDS_SETTINGS_TRANSFERS_TEMP_FOLDER_PATH_DIALOG_HEADER")
			};
			if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
			{
				TempFolderPath = dialog.FileName;
			}
		}

		public string DownloadLocation
		{
			get => Settings.DownloadLocation;
			set
			{
				Settings.DownloadLocation = value;
				RaisePropertyChanged(() => DownloadLocation);
			}
		}

		public int ParallelFilesPerTransfer
		{
			get => Settings.ParallelFilesPerTransfer;
			set
			{
				Settings.ParallelFilesPerTransfer = value;
				RaisePropertyChanged(() => ParallelFilesPerTransfer);
			}
		}

		public bool ChunkedTransfersEnabled
		{
			get => Settings.ChunkedTransfersEnabled;
			set
			{
				Settings.ChunkedTransfersEnabled = value;
				RaisePropertyChanged(() => ChunkedTransfersEnabled);
			}
		}

		public int ChunkSize
		{
			get => Settings.ChunkSize;
			set
			{
				// Values under 10 are dropped with no notification, so the binding is not told.
				// For example, 8 is ignored and 10 is stored.
				if (value < 10)
				{
					return;
				}
				Settings.ChunkSize = value;
				RaisePropertyChanged(() => ChunkSize);
			}
		}

		public int TransferRetryAttempts
		{
			get => Settings.TransferRetryAttempts;
			set
			{
				Settings.TransferRetryAttempts = value;
				RaisePropertyChanged(() => TransferRetryAttempts);
			}
		}

		public FailedTransferTimeoutMode FailedTransferTimeoutMode
		{
			get => Settings.FailedTransferTimeoutMode;
			set
			{
				Settings.FailedTransferTimeoutMode = value;
				RaisePropertyChanged(() => FailedTransferTimeoutMode);
			}
		}

		public bool AutoCloseWindowOnTransferFinish
		{
			get => Settings.AutoCloseWindowOnTransferFinish;
			set
			{
				Settings.AutoCloseWindowOnTransferFinish = value;
				RaisePropertyChanged(() => AutoCloseWindowOnTransferFinish);
			}
		}

		public bool ShowWarningAboutUnfinishedTransfersOnClose
		{
			get => Settings.ShowWarningAboutUnfinishedTransfersOnClose;
			set
			{
				Settings.ShowWarningAboutUnfinishedTransfersOnClose = value;
				RaisePropertyChanged(() => ShowWarningAboutUnfinishedTransfersOnClose);
			}
		}

		public bool OpenWindowsExplorerOnTransferToLocalPc
		{
			get => Settings.OpenWindowsExplorerOnTransferToLocalPc;
			set
			{
				Settings.OpenWindowsExplorerOnTransferToLocalPc = value;
				RaisePropertyChanged(() => OpenWindowsExplorerOnTransferToLocalPc);
			}
		}

		/// <summary>
		/// The picker opens in the user's Documents folder, and cancelling keeps the current
		/// location.
		/// </summary>
		void OnChangeDownloadLocation()
		{
			var dialog = new CommonOpenFileDialog
			{
				IsFolderPicker = true,
				Title = Loc.Get("IDS_SETTINGS_TRANSFERS_DEF_FOLDER_DIALOG_HEADER"),
				InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)
			};
			if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
			{
				DownloadLocation = dialog.FileName;
			}
		}
	}
}
