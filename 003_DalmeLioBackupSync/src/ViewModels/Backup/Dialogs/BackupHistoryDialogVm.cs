/*
 * Shows the run history of one backup job and lets the user view a run's error, open its backup
 * folder, restore from it or delete it. Each action works on SelectedItem and opens its follow-up
 * dialogs on the host dialog's sub-dialog overlay. Opening a folder goes through GetFolder, which
 * lists the job's target folder through the account's connection manager and caches that listing
 * for later lookups. While the dialog is open it listens for BackupItemUpdated; when one arrives
 * it re-raises Items and selects the first row. The subscription is made in OnLoaded and dropped
 * in OnClosing.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.Views.Backup;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Core.Localization;
using DalmeLio.Models.Backup;
using DalmeLio.Requests.Notifications.Backup;
using DalmeLio.Requests.Services;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DalmeLio.Core.Models;
using DalmeLio.Requests.Notifications.Misc;

namespace DalmeLio.BackupSync.ViewModels.Backup.Dialogs
{
    public class BackupHistoryDialogVm : DialogViewModel<BackupHistoryDialog>
    {
        public ITriggerService TriggerService { get; set; }

        public IBackupRequestsService BackupRequestsService { get; set; }

        /// <summary>
        /// Job whose runs are listed; it supplies Runs, Name, Id, Model and TargetFolder.
        /// </summary>
        private readonly BackupItemVm _backupItemVm;

        private BackupRunVm _selectedItem;

        

        public BackupHistoryDialogVm(BackupItemVm backupItemVm)
        {
            _backupItemVm = backupItemVm;
        }        

        /// <summary>
        /// Rebuilt on every read: each access wraps the job's runs in new BackupRunVm objects, and
        /// yields null rather than an empty list when Runs is null.
        /// </summary>
        public List<BackupRunVm> Items => _backupItemVm.Runs?.Select(c => new BackupRunVm(c)).ToList();

        public override string Title => string.Format(Loc.Get("Backup.History.Title"), _backupItemVm.Name);
        public override object Icon => FlatIcon.Get("BackupHistoryIcon");

        /// <summary>
        /// Each command getter returns a new DelegateCommand whose can-execute test reads the
        /// current SelectedItem.
        /// </summary>
        public ICommand ShowErrorInfoCommand => new DelegateCommand(OnShowError, () => !string.IsNullOrEmpty(SelectedItem?.ErrorMsg));
        public ICommand RemoveCommand => new DelegateCommand(OnRemove, () => SelectedItem != null);
        public ICommand ViewBackupCommand => new DelegateCommand(OnViewBackup, () => SelectedItem?.FolderName != null);
        public ICommand RestoreCommand => new DelegateCommand(OnRestore, CanRestore);

        public BackupRunVm SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Setting the same run again raises no change notice.
                if (Equals(value, _selectedItem)) return;
                _selectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }


        private void OnShowError()
        {
            if (SelectedItem?.ErrorMsg == null) return;
            Dialog.SubDialogOverlay.ShowDialog(new TextMessageDialogViewModel(SelectedItem.ErrorMsg, MessageBoxButton.OK, MessageBoxImage.Error));
        }
        private async void OnViewBackup()
        {
            // SelectedItem is read once, before the await; GetFolder returns null only after it
            // has shown an error dialog.
            var item = await GetFolder(SelectedItem.FolderName);
            if (item == null) return;
            // Before the entry is pushed out to open the folder, its FullName is set to the target
            // folder path joined with the run folder name.
            item.FullName = CommonHelper.PathCombine(_backupItemVm.TargetFolder.FullName, item.Name);
            TriggerService.Push(new RaiseFolderOpenNotification { Folder = item});
        }

        private bool CanRestore()
        {
            var s = SelectedItem?.Status;
            // Restore needs a backup folder and a run whose status is Success or
            // PartiallySuccessful; any other status is rejected.
            return SelectedItem?.FolderName != null && (s == BackupRunStatus.Success || s == BackupRunStatus.PartiallySuccessful);
        }

        private void OnRestore()
        {
            // Repeats the command's check, so a call with no valid selection does nothing.
            if (!CanRestore()) return;
            var vm = new RestoreBackupDialogVm(_backupItemVm, SelectedItem).BuildUp();
            Dialog.SubDialogOverlay.ShowDialog(vm.AsTitleDialog());
        }
        /// <summary>
        /// Cached listing of the job's target folder; GetFolder fills it and it is kept for the
        /// dialog's lifetime.
        /// </summary>
        private List<FileEntryBase> _targetFolderContent;
        private async Task<FileEntryBase> GetFolder(string name)
        {
            // Cache hit: a directory with this exact name is already in the last listing, so no
            // request or busy dialog is needed. On a miss the folder is listed again, so run
            // folders created after the first lookup are still found.
            if (_targetFolderContent?.Any(c => c.IsDirectory && c.Name == name) == true)
                return _targetFolderContent.FirstOrDefault(c => c.IsDirectory && c.Name == name);

            var busyDlg = new BusyDialogViewModel(Loc.Get("Backup.History.PleaseWait"));
            
            try
            {
                // Not awaited: the busy overlay stays up while the listing is fetched and is
                // dismissed through busyDlg.Close.
                Dialog.SubDialogOverlay.ShowDialog(busyDlg);

                var targetFolder = _backupItemVm.TargetFolder;

                var account = AccountsProvider.Instance.Get(targetFolder.AccountId);
                var api = ConnectionManagerProvider.GetConnectionManager(account);

                // The listing runs on a thread-pool thread. Its result replaces the cache even
                // when the name is then not found.
                _targetFolderContent = await Task.Run(() => api.GetFolderContent(_backupItemVm.TargetFolder));

                // Closed before the result is examined, so both the found and the not-found paths
                // leave no busy overlay behind.
                await busyDlg.Close();

                if (_targetFolderContent?.Any(c => c.IsDirectory && c.Name == name) == true)
                    return _targetFolderContent.FirstOrDefault(c => c.IsDirectory && c.Name == name);

                // The fresh listing has no directory with that name: an error is shown and the
                // method falls through to return null.
                await Dialog.SubDialogOverlay.ShowDialog(DialogsUtil.Error("Folder not found", nameof(BackupHistoryDialogVm), nameof(GetFolder)));
            }
            catch (Exception e)            
            {
                // If resolving the account, connecting or listing fails, the busy overlay is
                // closed before the error dialog is shown.
                await busyDlg.Close();
                await Dialog.SubDialogOverlay.ShowDialog(DialogsUtil.ErrorV2(e, nameof(BackupHistoryDialogVm), nameof(GetFolder)));
            }                 

            return null;
        }

        protected override Task OnLoaded()
        {
            // Paired with UnsubscribeFromAll in OnClosing, so a closed dialog no longer reacts to
            // job updates.
            TriggerService.Subscribe<BackupItemUpdated>(this, OnBackupUpdated);
            return base.OnLoaded();
        }

        protected override Task OnClosing(CancelEventArgs args)
        {
            TriggerService.UnsubscribeFromAll(this);
            return base.OnClosing(args);
        }

        private async void OnRemove()
        {
            if (SelectedItem == null) return;

            // Confirmation is asked only for runs that have a backup folder; a run with no
            // FolderName is removed at once.
            if (SelectedItem.FolderName != null)
            {
                var dlg = new TextMessageDialogViewModel(Loc.Get("Backup.History.Remove.Confirm"),
                                                         MessageBoxButton.YesNo,
                                                         MessageBoxImage.Exclamation);

                await Dialog.SubDialogOverlay.ShowDialog(dlg);
                if (dlg.Result != MessageBoxResult.Yes) return;
            }
            
            var busyDlg = new BusyDialogViewModel(Loc.Get("Backup.History.Deleting"));

            try
            {
                Dialog.SubDialogOverlay.ShowDialog(busyDlg);

                // Removal goes through the requests service with the job and run models; this
                // method does not refresh Items itself.
                await BackupRequestsService.RemoveRun(_backupItemVm.Model, SelectedItem.Model);

                await busyDlg.Close();                
            }
            catch (Exception e)
            {
                await busyDlg.Close();
                await Dialog.SubDialogOverlay.ShowDialog(DialogsUtil.ErrorV2(e, nameof(BackupHistoryDialogVm), nameof(OnRemove)));
            }     
        }

        private async void OnBackupUpdated(BackupItemUpdated obj)
        {
            // Updates for other jobs are ignored.
            if (obj.Item.Id != _backupItemVm.Id) return;
            RaisePropertyChanged(nameof(Items));
            // The short delay lets the list view rebind to the rebuilt Items before the first row
            // is selected on the GUI thread.
            await Task.Delay(50);
            GuiUtils.Invoke(() => Dialog.ListView.SelectedIndex = 0);
        }
    }
}
