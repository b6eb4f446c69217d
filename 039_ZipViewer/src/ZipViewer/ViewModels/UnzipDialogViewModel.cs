/*
 * Gets a zip file and extracts it into a temporary folder while showing progress, falling back to
 * a password prompt when extraction is refused. On load it reserves a temp folder sized to the
 * file and gets the archive path, either from the entry itself or by downloading it through a
 * transfer overlay. It then extracts into a subfolder named after the archive. Decompressor
 * progress events drive Progress and DisplayState, and OkCommand retries extraction with the
 * password that was typed. On success it pushes an open-folder notification and closes; on close
 * it stops any transfer and cancels extraction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using DalmeLio.Transfers.EventArgs;

using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Notifications;
using DalmeLio.Core.Services;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;

using GalaSoft.MvvmLight;

using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

using DalmeLio.Transfers.Compression;
using DalmeLio.Transfers.GUI.ViewModels;
using DalmeLio.Transfers.Transfers;

using ICSharpCode.SharpZipLib.Zip;

using ZipViewer.Views;

namespace ZipViewer.ViewModels
{
    public class UnzipDialogViewModel : DialogViewModel<UnzipDialog>
    {
        /// <summary>
        /// Reserved in OnLoaded; its ID is the parent path both for the download and for the
        /// extraction target.
        /// </summary>
        private FileEntryBase _tempFolder;
        private readonly FileEntryBase _file;
        /// <summary>
        /// Only created when a download runs, which is why OnClosing checks it for null.
        /// </summary>
        private Transfer _transfer;

        private string _zipFilePath;
        private bool _isPasswordPaneVisible;
        private string _destinationPath;
        private bool _isDecompressionPaneVisible;
        private float _progress;
        private string _password;
        private ISettingsService _settingsService;
        private ITriggerService _triggerService;
        private ITempStorage _tempStorage;
        private FileDecompressor _fileDecompressor;

        public UnzipDialogViewModel(FileEntryBase file)
        {
            _file = file;
        }

        /// <summary>
        /// This class never assigns these services itself; TempStorage is used in OnLoaded and
        /// TriggerService after a successful extraction, so both must be set before the dialog
        /// loads.
        /// </summary>
        public ISettingsService SettingsService
        {
            get => _settingsService;
            set => _settingsService = value;
        }

        public ITriggerService TriggerService
        {
            get => _triggerService;
            set => _triggerService = value;
        }

        public ITempStorage TempStorage
        {
            get => _tempStorage;
            set => _tempStorage = value;
        }

        public override string Title => Loc.Get(ResourceStrings.Lookup(2056854217));

        public override object Icon => FlatIcon.Get(ResourceStrings.Lookup(2056854369));

        public FileDecompressor FileDecompressor
        {
            get => _fileDecompressor;
            set => _fileDecompressor = value;
        }

        public bool IsPasswordPaneVisible
        {
            get => _isPasswordPaneVisible;
            set
            {
                if (value == _isPasswordPaneVisible) {
                    return;
                }

                _isPasswordPaneVisible = value;
                RaisePropertyChanged(ResourceStrings.Lookup(2056854189));
            }
        }

        public bool IsDecompressionPaneVisible
        {
            get => _isDecompressionPaneVisible;
            set
            {
                if (value == _isDecompressionPaneVisible) {
                    return;
                }

                _isDecompressionPaneVisible = value;
                RaisePropertyChanged(ResourceStrings.Lookup(2056854145));
            }
        }

        public float Progress
        {
            get => _progress;
            private set
            {
                // Repeated equal progress values raise no notifications.
                if (value.Equals(_progress)) {
                    return;
                }

                _progress = value;
                RaisePropertyChanged(ResourceStrings.Lookup(2056854114));
                // DisplayState formats Progress, so it must be refreshed whenever Progress
                // changes.
                RaisePropertyChanged(() => DisplayState);
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                if (value == _password) {
                    return;
                }

                _password = value;
                RaisePropertyChanged(ResourceStrings.Lookup(2056854129));
            }
        }

        public string DisplayState => Loc.Get(ResourceStrings.Lookup(2056854080), Progress);

        public FileEntryBase File => _file;

        /// <summary>
        /// Enabled only while the dialog's password pane holds non-empty text; it reads the pane
        /// directly, not the Password property.
        /// </summary>
        public ICommand OkCommand => new DelegateCommand(OnDone, () => !string.IsNullOrEmpty(Dialog?.PasswordPane?.Password));

        private void FileDecompressor_OnProgressChanged(object sender, ExtractionProgressEventArgs args)
        {
            Progress = args.Progress;
        }

        private async void OnDone()
        {
            // DecompressAsync passes Password to the extractor, so the pane's text has to be
            // copied here before the retry.
            Password = Dialog.PasswordPane.Password;
            try {
                await DecompressAsync();
            } catch (Exception ex) {
                await Dialog.DialogOverlay.ShowDialog(DialogsUtil.ErrorV2(ex, ResourceStrings.Lookup(2056854331), ResourceStrings.Lookup(2056854302)));
                await CloseDialog();
            }
        }

        protected override Task OnLoaded()
        {
            // Requested with the file size and created before the download or the extraction needs
            // its ID.
            _tempFolder = _tempStorage.GetTempFolder(_file.Size);
            FileDecompressor = new FileDecompressor().BuildUp();
            // Subscribed before extraction starts so that the first progress report is not missed.
            FileDecompressor.ProgressUpdated += FileDecompressor_OnProgressChanged;

            // Not awaited: OnLoaded returns at once while download and extraction go on, and
            // DownloadFileAsync handles its own errors.
            DownloadFileAsync();

            return Task.CompletedTask;
        }

        private async Task DownloadFileAsync()
        {
            try {
                // When AccountId is 1000, the entry's ID is used as the archive path and no
                // transfer runs.
                if (_file.AccountId == 1000) {
                    _zipFilePath = _file.ID;
                } else {
                    await DownloadAsync();
                }

                // Example: an archive path ending in "photos.zip" extracts to a "photos" folder
                // inside the temp folder.
                _destinationPath = Path.Combine(_tempFolder.ID, Path.GetFileNameWithoutExtension(_zipFilePath));
                await DecompressAsync();
            } catch (Exception ex) {
                await Dialog.DialogOverlay.ShowDialog(DialogsUtil.ErrorV2(ex, ResourceStrings.Lookup(2056854331), ResourceStrings.Lookup(2056854255)));
                await CloseDialog();
            }
        }

        protected override Task OnClosing(CancelEventArgs args)
        {
            _transfer?.Stop();
            FileDecompressor?.Cancel();
            return base.OnClosing(args);
        }

        private async Task DecompressAsync()
        {
            // Resets the panes and progress so that a password retry starts again from 0 with the
            // progress pane showing.
            IsPasswordPaneVisible = false;
            IsDecompressionPaneVisible = true;
            Progress = 0;

            try {
                await FileDecompressor.ExtractAsync(_zipFilePath, _destinationPath, Password);
            } catch (UnauthorizedAccessException) {
                IsDecompressionPaneVisible = false;
                IsPasswordPaneVisible = true;
                return;
            } catch (ZipException ex) {
                // A ZipException whose message contains the looked-up text shows an error message
                // and reopens the password pane. Any other ZipException is rethrown to the
                // caller's catch in OnDone or DownloadFileAsync, which reports it and closes.
                if (ex.Message is { } message && message.ContainsCaseInsensitive(ResourceStrings.Lookup(2056854342))) {
                    await Dialog.DialogOverlay.ShowDialog(new TextMessageDialogViewModel(Loc.Get(ResourceStrings.Lookup(2056854365)), MessageBoxButton.OK, MessageBoxImage.Error));

                    IsDecompressionPaneVisible = false;
                    IsPasswordPaneVisible = true;
                    return;
                }

                throw;
            } catch (Exception e) {
                await Dialog.DialogOverlay.ShowDialog(DialogsUtil.ErrorV2(e, ResourceStrings.Lookup(2056854331), ResourceStrings.Lookup(2056854302)));
                await CloseDialog();
                return;
            }

            // Reached only after extraction succeeds.
            _triggerService.Push(new OpenFolderNotification(_destinationPath));
            CloseDialog();
        }

        private async Task DownloadAsync()
        {
            _transfer = new Transfer(new List<FileEntryBase> { _file }, _tempFolder);
            var vm = new TransferDialogViewModel(_transfer).BuildUp();
            // Closes the transfer overlay when the transfer completes, which lets the awaited
            // ShowDialog return.
            _transfer.StateChanged += (sender, _) => { if (sender is Transfer transfer && transfer.State == TransferState.Completed) { vm.CloseDialog(); } };
            await Dialog.TransferOverlay.ShowDialog(vm);

            // If the overlay closes in any state other than Completed, this throws
            // OperationCanceledException, which DownloadFileAsync reports before closing.
            if (_transfer.State != TransferState.Completed) {
                throw new OperationCanceledException();
            }

            // A completed transfer can still have failed files; that counts as an error too.
            if (_transfer.FailedFilesCount > 0) {
                throw new Exception(ResourceStrings.Lookup(2056854259));
            }

            // Path of the downloaded copy; this is null if GetResult returns null.
            _zipFilePath = _transfer.GetResult(_file)?.ID;
        }
    }
}
