/*
 * Backs the transfers page of the settings dialog. Each bindable property reads and writes
 * straight through to the page's SettingsTransfers object and then raises a change notification,
 * so an edit lands on that object at once. Two commands open folder pickers. The path the user
 * picks is passed through the matching property setter, so the view is notified the same way as
 * for a typed edit.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Dialogs.ViewModels;
using NeatView.Controls.UI.Editor;
using Views;

namespace DalmeLio.ViewModels.Settings {
    public class TransferSettingsVm : SettingsPageDialogViewModel<TransferSettingsView, SettingsTransfers> {
        public TransferSettingsVm() {
        }

        public override string Title => Loc.Get("Window.DialogSettings.SettingsTransfers.Title");

        public override object Icon => FlatIcon.Get("ic.upload");

        /// <summary>
        /// Each read of this property builds a new DelegateCommand. Both picker commands leave the
        /// stored path untouched when the dialog is cancelled.
        /// </summary>
        public ICommand ChangeDownloadLocationCommand => new DelegateCommand(ChangeDownloadLocation);

        public ICommand ChangeTempFolderPathCommand => new DelegateCommand(ChangeTempFolderPath);

        public TempFolderType TempFolderType {
            get => Settings.TempFolderType;
            // IsCustomFolder is derived from this value and has no setter of its own, so this
            // setter raises it too. Without that, controls bound to IsCustomFolder would not
            // update when the type switches to or from Custom.
            set {
                Settings.TempFolderType = value;
                RaisePropertyChanged(() => TempFolderType);
                RaisePropertyChanged(() => IsCustomFolder);
            }
        }

        public bool IsCustomFolder => TempFolderType == TempFolderType.Custom;

        public string TempFolderPath {
            get => Settings.TempFolderPath;
            set {
                Settings.TempFolderPath = value;
                RaisePropertyChanged(() => TempFolderPath);
            }
        }

        /// <summary>
        /// Opens a folder picker with no initial directory. Only an Ok result writes the path, and
        /// it goes through TempFolderPath so the change is announced.
        /// </summary>
        private void ChangeTempFolderPath() {
            var dialog = new CommonOpenFileDialog { IsFolderPicker = true, Title = Loc.Get("Settings.Transfers.SelectTempFolderDlg.Title") };

            var result = dialog.ShowDialog();

            if (result == CommonFileDialogResult.Ok) {
                TempFolderPath = dialog.FileName;
            }
        }
        
        public string DownloadLocation {
            get => Settings.DownloadLocation;
            set {
                Settings.DownloadLocation = value;
                RaisePropertyChanged(() => DownloadLocation);
            }
        }

        /// <summary>
        /// Unlike ChunkSize, there is no range check here: any int, including zero or a negative,
        /// is stored as given.
        /// </summary>
        public int ParallelFilesPerTransfer {
            get => Settings.ParallelFilesPerTransfer;
            set {
                Settings.ParallelFilesPerTransfer = value;
                RaisePropertyChanged(() => ParallelFilesPerTransfer);
            }
        }

        public bool ChunkedTransfersEnabled {
            get => Settings.ChunkedTransfersEnabled;
            set {
                Settings.ChunkedTransfersEnabled = value;
                RaisePropertyChanged(() => ChunkedTransfersEnabled);
            }
        }

        public int ChunkSize {
            get => Settings.ChunkSize;
            set {
                // Values below 10 are dropped without a word: both the store and the notification
                // are skipped. Setting 5 keeps the previous size, while 10 or more is stored as
                // given. No upper bound is checked.
                if (value < 10) {
                    return;
                }

                Settings.ChunkSize = value;
                RaisePropertyChanged(() => ChunkSize);
            }
        }

        public int TransferRetryAttempts {
            get => Settings.TransferRetryAttempts;
            set {
                Settings.TransferRetryAttempts = value;
                RaisePropertyChanged(() => TransferRetryAttempts);
            }
        }

        public FailedTransferTimeoutMode FailedTransferTimeoutMode {
            get => Settings.FailedTransferTimeoutMode;
            set {
                Settings.FailedTransferTimeoutMode = value;
                RaisePropertyChanged(() => FailedTransferTimeoutMode);
            }
        }

        public bool AutoCloseWindowOnTransferFinish {
            get => Settings.AutoCloseWindowOnTransferFinish;
            set {
                Settings.AutoCloseWindowOnTransferFinish = value;
                RaisePropertyChanged(() => AutoCloseWindowOnTransferFinish);
            }
        }

        public bool ShowWarningAboutUnfinishedTransfersOnClose {
            get => Settings.ShowWarningAboutUnfinishedTransfersOnClose;
            set {
                Settings.ShowWarningAboutUnfinishedTransfersOnClose = value;
                RaisePropertyChanged(() => ShowWarningAboutUnfinishedTransfersOnClose);
            }
        }

        public bool OpenWindowsExplorerOnTransferToLocalPc {
            get => Settings.OpenWindowsExplorerOnTransferToLocalPc;
            set {
                Settings.OpenWindowsExplorerOnTransferToLocalPc = value;
                RaisePropertyChanged(() => OpenWindowsExplorerOnTransferToLocalPc);
            }
        }

        /// <summary>
        /// Works like ChangeTempFolderPath, but the picker starts in the user's Personal
        /// (Documents) folder. The chosen folder goes through DownloadLocation so bound controls
        /// refresh.
        /// </summary>
        private void ChangeDownloadLocation() {
            var dialog = new CommonOpenFileDialog { IsFolderPicker = true, Title = Loc.Get("Settings.Transfers.SelectDownloadTargetFolderDlg.Title"), InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) };
            var result = dialog.ShowDialog();

            if (result == CommonFileDialogResult.Ok) {
                DownloadLocation = dialog.FileName;
            }
        }
    }
}
