/*
 * Runs a quick-share flow for a set of files. Once the dialog loads, it makes sure a storage
 * account is chosen, copies the files into that account's temp folder through a transfer dialog,
 * and then opens a share dialog for the uploaded item. Both constructors end in the same _files
 * list. CheckBackupSettings, Upload, UploadFileEntries and Share run in that order, and the later
 * steps read the _uploadDirectory and _uploadTransfer fields that the earlier ones set. The dialog
 * closes itself at the end, whether the flow succeeds, fails or is cancelled.
 */
using Autofac;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Dialogs.Views;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.EventArgs;
using DalmeLio.Transfers.GUI.ViewModels;
using DalmeLio.Transfers.Transfers;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace DalmeLio.Dialogs.ViewModels
{
    public class QuickShareDialogViewModel : DialogViewModel<QuickShareDialog>
    {
        private readonly List<FileEntryBase> _files;
        private FileEntryBase _uploadDirectory;
        private Transfer _uploadTransfer;
        private ISettingsService _settingsService;

        /// <summary>
        /// Each path is turned into a Unix-style path and looked up through the local account's
        /// connection manager. Directory.Exists tells the lookup whether to treat the path as a
        /// folder, so a path that is not an existing local directory is treated as a file.
        /// </summary>
        public QuickShareDialogViewModel(List<string> files)
        {
            _files = new List<FileEntryBase>();

            var localConnectionManager = ConnectionManagerProvider.GetConnectionManager(AccountsProvider.Instance.LocalAccount);
            
            foreach (var file in files)
            {
                var unixFile = CommonHelper.ConvertWindowsPathToUnixPath(file);
                var fileEntry = localConnectionManager.GetItemByPath(unixFile, Directory.Exists(file));
                _files.Add(fileEntry);
            }
        }

        /// <summary>
        /// Keeps the caller's list itself rather than a copy.
        /// </summary>
        public QuickShareDialogViewModel(List<FileEntryBase> files)
        {
            _files = files;
        }

        /// <summary>
        /// Must be set before the dialog loads, because CheckBackupSettings reads the share
        /// settings through it.
        /// </summary>
        public ISettingsService SettingsService
        {
            get => _settingsService;
            set => _settingsService = value;
        }

        public override string Title => Loc.Get("QuickShare");

        public override object Icon => FlatIcon.Get("FlatArrowUpBoldLoop");

        /// <summary>
        /// Upload is started without awaiting, so OnLoaded returns at once. When no account is
        /// available, the dialog closes instead.
        /// </summary>
        protected override async Task OnLoaded()
        {
            var canUpload = await CheckBackupSettings();
            if (!canUpload)
            {
                _ = CloseDialog(true);
                return;
            }

            _ = Upload();
        }

        /// <summary>
        /// Picks the account whose ID is stored in QuickShareStorageId. If there is none, it falls
        /// back to the first FTP account and writes that account's ID back into the settings. It
        /// returns false only when neither lookup finds an account, after telling the user that a
        /// storage account is required.
        /// </summary>
        private async Task<bool> CheckBackupSettings()
        {
            var settings = SettingsService.GetSettings<SettingsShare>();

            var quickShareAccount = AccountsProvider.Instance.Accounts.FirstOrDefault(x => x.ID == settings.QuickShareStorageId);

            if (quickShareAccount == null)
            {
                quickShareAccount = AccountsProvider.Instance.Accounts.FirstOrDefault(x => x.AccountType == ServiceAccountType.Ftp);
                settings.QuickShareStorageId = quickShareAccount?.ID;
            }

            if (quickShareAccount is null)
            {
                var dialogModel = new TextMessageDialogViewModel(Loc.Get("QsStorageRequired"), MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                await Dialog.subDialogOverlay.ShowDialog(dialogModel);
                return false;
            }

            return true;
        }

        private async Task Upload()
        {
            try
            {
                var busyDialog = new BusyDialogViewModel(Loc.Get("QsLoading"));
                Dialog.subDialogOverlay.ShowDialog(busyDialog);

                var settings = ContainerService.GetContainer().Resolve<ISettingsService>().GetSettings<SettingsShare>();

                var quickShareAccount = AccountsProvider.Instance.Accounts.FirstOrDefault(x => x.ID == settings.QuickShareStorageId);

                var connectionManager = ConnectionManagerProvider.GetConnectionManager(quickShareAccount);

                _uploadDirectory = await quickShareAccount.GetTempFolder();

                // With more than one file, a subfolder named after the first entry's parent folder
                // is created inside the temp folder, e.g. an ID ending in "Photos/a.jpg" gives
                // "Photos". Any error here is ignored, and the files then go straight into the
                // temp folder.
                try
                {
                    if (_files.Count > 1)
                    {
                        var multipleDirectory = new DirectoryInfo(Path.GetDirectoryName(_files.First().ID)).Name;

                        var multipleDirectoryName = multipleDirectory.RemoveInvalidChars();

                        _uploadDirectory = await connectionManager.CreateDirectory(multipleDirectoryName, _uploadDirectory);
                    }
                }
                catch (Exception)
                {
                    //array of files comes from different directories
                }

                // The busy overlay is closed before the transfer dialog takes its place.
                await busyDialog.Close();
                
                await UploadFileEntries();
                
                await Share();
            }
            catch (Exception e)
            {
                // A cancellation raised by Share is rethrown without an error message, and the
                // finally block still closes the dialog. Other errors are shown to the user.
                if (e is OperationCanceledException)
                {
                    throw;
                }

                await Dialog.subDialogOverlay.ShowDialog(DialogsUtil.ErrorV2(e, "QsLoadingErrorHeader", "QsLoadingError"));
            }
            finally
            {
                await CloseDialog(true);
            }
        }

        /// <summary>
        /// Copies _files into _uploadDirectory and shows the transfer dialog. The local handler
        /// closes that dialog and detaches itself when the transfer reaches Closed or Invalid; it
        /// ignores all other states.
        /// </summary>
        private async Task UploadFileEntries()
        {
            _uploadTransfer = new Transfer(_files, _uploadDirectory, TransferType.Copy);

            var transferDialogViewModel = DalmeLio.Core.Misc.ContainerExtensions.BuildUp<TransferDialogViewModel>(new TransferDialogViewModel(_uploadTransfer), false);
            transferDialogViewModel.IsQuickShareUpload = true;

            _uploadTransfer.StateChanged += Transfer_OnStateChanged;
                    
            await Dialog.subDialogOverlay.ShowDialog(transferDialogViewModel);

            return;
            
            void Transfer_OnStateChanged(object sender, TransferStateChangedEventArgs e)
            {
                switch (e.NewState)
                {
                    case TransferState.Closed:
                    {
                        transferDialogViewModel.Close(false);
                        _uploadTransfer.StateChanged -= Transfer_OnStateChanged;
                        break;
                    }

                    case TransferState.Invalid:
                    {
                        transferDialogViewModel.Close(false);
                        _uploadTransfer.StateChanged -= Transfer_OnStateChanged;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A transfer that is not in the Completed state counts as a cancellation, and any failed
        /// file is an error. A single file shares the transfer's result entry for that file, while
        /// several files share the upload folder as a whole; a null entry is also an error. The
        /// email dialog opens only after the share dialog is done, and only if that dialog
        /// requested email.
        /// </summary>
        private async Task Share()
        {
            if (_uploadTransfer.State != TransferState.Completed)
            {
                throw new OperationCanceledException();
            }

            if (_uploadTransfer.FailedFilesCount > 0)
            {
                throw new Exception("QsFilesFailedToUpload");
            }

            var shareEntry = _files.Count == 1 ? _uploadTransfer.GetResult(_files.First()) : _uploadDirectory;
            if (shareEntry == null)
            {
                throw new Exception();
            }

            var browserItem = BrowserItem.Create(shareEntry);

            var shareDialogViewModel = DalmeLio.Core.Misc.ContainerExtensions.BuildUp<ShareDialogViewModel>(new ShareDialogViewModel(browserItem), false);

            await Dialog.subDialogOverlay.ShowDialog(shareDialogViewModel, true);

            if (shareDialogViewModel.EmailRequested)
            {
                await Dialog.subDialogOverlay.ShowDialog(shareDialogViewModel.CreateEmailDialog(), true);
            }
        }
    }
}
