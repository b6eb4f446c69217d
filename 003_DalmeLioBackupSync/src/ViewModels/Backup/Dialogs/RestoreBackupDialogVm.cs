using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DalmeLio.BackupSync.Views.Backup;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Core.Services.Implementation;
using DalmeLio.Models.Backup;
using DalmeLio.Transfers.Compression;
using DalmeLio.Transfers.EventArgs;
using DalmeLio.Transfers.Transfers;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.Backup.Dialogs
{
    /// <summary>
    /// Restores one run of a backup (opened from the history) into the backup's source folder.
    /// The run's snapshot folder is read from the target; a zipped run ("Backup.zip", optionally
    /// password protected) is first copied to a local temp folder and extracted. With the
    /// SafeRestore setting the items are staged in a folder beside them and swapped in only when
    /// the whole transfer succeeded; without it the items they replace are removed first and the
    /// snapshot is transferred straight into the source folder.
    /// </summary>
    public class RestoreBackupDialogVm : DialogViewModel<RestoreBackupDialog>
    {
        /// <summary>
        /// Archive name BackupJob gives the zip of a compressed or encrypted run.
        /// </summary>
        private const string ArchiveName = "Backup.zip";

        private readonly BackupItemVm _backupItemVm;
        private readonly BackupRunVm _run;

        private bool _isBusy;
        private string _progress;
        private string _password;
        private Transfer _currentTransfer;
        private FileDecompressor _currentDecompressor;
        private bool _isCancelled;

        public RestoreBackupDialogVm(BackupItemVm backupItemVm, BackupRunVm run)
        {
            _backupItemVm = backupItemVm;
            _run = run;
            // The stored password is offered; it can be typed when it can not be read back.
            if (backupItemVm.IsEncryptionEnabled)
                _password = backupItemVm.Model.GetEncryptionPassword();
        }

        public ISettingsService SettingsService { get; set; }

        public override string Title => Loc.Get("Backup.Restore.Title", _backupItemVm.Name);

        public override object Icon => FlatIcon.Get("BackupHistoryIcon");

        public string BackupName => _backupItemVm.Name;

        public string RunDate => _run.StartTimeStr;

        public string FolderName => _run.FolderName;

        /// <summary>
        /// Where the items are restored to: the folder the backup reads its sources from.
        /// </summary>
        public FileEntryBase DestinationFolder => _backupItemVm.SourceParentFolder;

        public List<string> ItemNames => _backupItemVm.SourceItems?.Select(c => c.Name).ToList() ?? new List<string>();

        public bool IsPasswordRequired => _backupItemVm.IsEncryptionEnabled;

        public string Password
        {
            get => _password;
            set
            {
                if (value == _password) return;
                _password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public string Progress
        {
            get => _progress;
            private set
            {
                if (value == _progress) return;
                _progress = value;
                RaisePropertyChanged(nameof(Progress));
            }
        }

        public ICommand RestoreCommand => new DelegateCommand(OnRestore, () => !IsBusy);

        public ICommand CancelCommand => new DelegateCommand(OnCancel);

        private async void OnRestore()
        {
            if (IsBusy) return;
            IsBusy = true;
            _isCancelled = false;

            try
            {
                await Restore();
                Progress = null;
                IsBusy = false;

                await Dialog.SubDialogOverlay.ShowDialog(new TextMessageDialogViewModel(Loc.Get("Backup.Restore.Completed"), MessageBoxButton.OK, MessageBoxImage.Asterisk));
                CloseDialog(true);
            }
            catch (Exception e)
            {
                Progress = null;
                IsBusy = false;

                if (_isCancelled)
                    return;

                await Dialog.SubDialogOverlay.ShowDialog(DialogsUtil.ErrorV2(e, nameof(RestoreBackupDialogVm), nameof(OnRestore)));
            }
        }

        /// <summary>
        /// Stops the running step; when nothing runs the dialog closes.
        /// </summary>
        private void OnCancel()
        {
            if (!IsBusy)
            {
                CloseDialog(false);
                return;
            }

            _isCancelled = true;
            _currentTransfer?.Stop();
            _currentDecompressor?.Cancel();
        }

        private async Task Restore()
        {
            var backup = _backupItemVm.Model;

            // The snapshot folder is looked up by the run's folder name inside the target folder.
            var targetMgr = ConnectionManagerProvider.GetConnectionManager(AccountsProvider.Instance.Get(backup.TargetFolder.AccountId));
            var targetContent = await Task.Run(() => targetMgr.GetFolderContent(backup.TargetFolder));
            var snapshot = targetContent?.FirstOrDefault(c => c.IsDirectory && c.Name == _run.FolderName)
                ?? throw new Exception(Loc.Get("Backup.Restore.FolderNotFound", _run.FolderName));

            var snapshotContent = await Task.Run(() => targetMgr.GetFolderContent(snapshot)) ?? new List<FileEntryBase>();

            string tempPath = null;
            try
            {
                List<FileEntryBase> items;
                if (backup.RequiresArchive())
                {
                    var archive = snapshotContent.FirstOrDefault(c => !c.IsDirectory && c.Name == ArchiveName)
                        ?? throw new Exception(Loc.Get("Backup.Restore.ArchiveNotFound", ArchiveName));

                    tempPath = new TempStorage(SettingsService).GetTempPath(archive.Size * 2);
                    items = await ExtractArchive(archive, tempPath);
                }
                else
                {
                    items = snapshotContent;
                }

                if (!items.Any())
                    throw new Exception(Loc.Get("Backup.Restore.Empty"));

                var destination = backup.SourceParentFolder;
                var destMgr = ConnectionManagerProvider.GetConnectionManager(AccountsProvider.Instance.Get(destination.AccountId));

                if (SettingsService.GetSettings<SettingsBackup>().SafeRestore)
                    await RestoreStaged(items, destination, destMgr);
                else
                    await RestoreInPlace(items, destination, destMgr);
            }
            finally
            {
                if (tempPath != null)
                {
                    try
                    {
                        Directory.Delete(tempPath, true);
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Warning(ex, "Restore temp folder cleanup");
                    }
                }
            }
        }

        /// <summary>
        /// Copies the archive into the local temp folder, extracts it beside it and returns the
        /// extracted top-level entries.
        /// </summary>
        private async Task<List<FileEntryBase>> ExtractArchive(FileEntryBase archive, string tempPath)
        {
            var localMgr = ConnectionManagerProvider.GetConnectionManager(AccountsProvider.Instance.LocalAccount);
            var tempFolder = localMgr.GetItemByPath(tempPath.ConvertWindowsPathToUnixPath(), true);

            await RunTransfer(new Transfer(new List<FileEntryBase> { archive }, tempFolder));

            var zipPath = Path.Combine(tempPath, archive.Name);
            var outputPath = Path.Combine(tempPath, "Restore");

            using (var decompressor = new FileDecompressor())
            {
                _currentDecompressor = decompressor;
                decompressor.ProgressUpdated += (s, e) => Progress = Loc.Get("Backup.Restore.Progress.Extracting", e.Progress.ToString("0.0"));
                try
                {
                    await decompressor.ExtractAsync(zipPath, outputPath, string.IsNullOrEmpty(Password) ? null : Password);
                }
                finally
                {
                    _currentDecompressor = null;
                }
            }

            if (!Directory.Exists(outputPath))
                throw new Exception(Loc.Get("Backup.Restore.Empty"));

            var outputFolder = localMgr.GetItemByPath(outputPath.ConvertWindowsPathToUnixPath(), true);
            return await localMgr.GetFolderContent(outputFolder) ?? new List<FileEntryBase>();
        }

        /// <summary>
        /// Transfers into a staging folder inside the destination; only after a complete transfer
        /// are the replaced items removed and the staged ones moved in. A failed transfer removes
        /// the staging folder and leaves the destination untouched.
        /// </summary>
        private async Task RestoreStaged(List<FileEntryBase> items, FileEntryBase destination, ConnectionManagerBase destMgr)
        {
            var staging = await destMgr.CreateDirectory($"{_run.FolderName}_restore_{CommonHelper.RandomString(3)}", destination);
            try
            {
                await RunTransfer(new Transfer(items, staging));
            }
            catch (Exception)
            {
                await RemoveQuietly(destMgr, staging);
                throw;
            }

            Progress = Loc.Get("Backup.Restore.Progress.Replacing");
            var staged = await destMgr.GetFolderContent(staging) ?? new List<FileEntryBase>();
            var existing = await destMgr.GetFolderContent(destination) ?? new List<FileEntryBase>();

            foreach (var item in staged)
            {
                var old = existing.FirstOrDefault(c => c.Name == item.Name && c.FullName != staging.FullName);
                if (old != null)
                    await destMgr.Remove(old);

                await destMgr.Move(item, destination, item.Name);
            }

            await destMgr.Remove(staging);
        }

        /// <summary>
        /// Removes the items the snapshot replaces and transfers it straight into the destination.
        /// </summary>
        private async Task RestoreInPlace(List<FileEntryBase> items, FileEntryBase destination, ConnectionManagerBase destMgr)
        {
            var existing = await destMgr.GetFolderContent(destination) ?? new List<FileEntryBase>();
            foreach (var old in existing.Where(c => items.Any(i => i.Name == c.Name)).ToList())
                await destMgr.Remove(old);

            await RunTransfer(new Transfer(items, destination));
        }

        /// <summary>
        /// Runs one transfer with progress shown in the dialog; a stopped, failed or incomplete
        /// transfer throws.
        /// </summary>
        private async Task RunTransfer(Transfer transfer)
        {
            transfer.ProgressUpdated += OnTransferProgress;
            _currentTransfer = transfer;
            try
            {
                await transfer.Start();
            }
            finally
            {
                transfer.ProgressUpdated -= OnTransferProgress;
                _currentTransfer = null;
            }

            if (transfer.State == TransferState.Stopped || _isCancelled)
                throw new OperationCanceledException();
            if (transfer.NotEnoughSpace)
                throw new Exception(Loc.Get("Backup.Restore.NotEnoughSpace"));
            if (transfer.State == TransferState.Failed)
                throw transfer.TransferException ?? new Exception(Loc.Get("Backup.Restore.Failed"));
            if (transfer.FailedFilesCount > 0)
                throw new Exception(Loc.Get("Backup.Restore.FailedFiles", transfer.FailedFilesCount, transfer.FilesCount));
        }

        private void OnTransferProgress(object sender, TransferProgressUpdatedEventArgs e)
        {
            var value = float.IsNaN(e.Progress) ? 0 : e.Progress;
            Progress = Loc.Get("Backup.Restore.Progress.Transferring", value.ToString("0.0"));
        }

        private static async Task RemoveQuietly(ConnectionManagerBase mgr, FileEntryBase item)
        {
            try
            {
                await mgr.Remove(item);
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Restore staging folder cleanup");
            }
        }

        protected override Task OnClosing(CancelEventArgs args)
        {
            // A restore can not be left running behind a closed dialog.
            if (IsBusy)
            {
                _isCancelled = true;
                _currentTransfer?.Stop();
                _currentDecompressor?.Cancel();
            }
            return base.OnClosing(args);
        }
    }
}
