/*
 * Shows the run history of one folder notification in a dialog and lets the user read a run's
 * error, read its change list, or remove the run. Items wraps each run of the notification passed
 * to the constructor in a row view model, and all three commands act on the row held in
 * SelectedItem. While the dialog is open it listens for FolderNotificationUpdated triggers:
 * OnLoaded subscribes and OnClosing unsubscribes, so TriggerService must be set before the dialog
 * loads. An update for the same Id makes the view reread Items and reselects the first row.
 */
using DalmeLio.BackupSync.Views.FolderNotifications;
using DalmeLio.Core.Services;
using DalmeLio.Requests.Notifications.FolderNotification;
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
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications.Dialogs
{
    public class FolderNotificationHistoryDialogVm : DialogViewModel<FolderNotificationHistoryDialog>
    {
        /// <summary>
        /// Supplies the run list, the name in the title, the Id that updates are matched against,
        /// and the parent model sent on removal.
        /// </summary>
        private readonly FolderNotificationItemVm _folderNotificationItemVm;
        private FolderNotificationRunVm _selectedItem;

        public FolderNotificationHistoryDialogVm(FolderNotificationItemVm folderNotificationItemVm)
        {
            _folderNotificationItemVm = folderNotificationItemVm;
        }

        public ITriggerService TriggerService { get; set; }

        public IFolderNotificationRequestsService FolderNotificationRequestsService { get; set; }

        /// <summary>
        /// Rebuilt on every read: each access projects the current Runs into new
        /// FolderNotificationRunVm objects, so rows from an earlier read are not the same
        /// instances. Returns null, not an empty list, when Runs is null.
        /// </summary>
        public List<FolderNotificationRunVm> Items
        {
            get
            {
                var items = _folderNotificationItemVm.Runs;
                if (items == null)
                {
                    return null;
                }

                return items.Select(c => new FolderNotificationRunVm(c)).ToList();
            }
        }

        public override string Title
        {
            get
            {
                return _folderNotificationItemVm.Name + " - Folder Watcher History";
            }
        }

        public override object Icon
        {
            get
            {
                return FlatIcon.Get("FolderNotificationHistoryIcon");
            }
        }

        /// <summary>
        /// A new command is built on each read. It is enabled only when the selected run has a
        /// non-empty error message, and OnShowError repeats a null check before showing it.
        /// </summary>
        public ICommand ShowErrorInfoCommand
        {
            get
            {
                return new DelegateCommand(OnShowError, () => string.IsNullOrEmpty(SelectedItem?.ErrorMsg) == false);
            }
        }

        /// <summary>
        /// Enabled only for a selected run with ChangeCount above zero; with no selection the
        /// null-conditional yields null, and null &gt; 0 is false.
        /// </summary>
        public ICommand ShowChangesCommand
        {
            get
            {
                return new DelegateCommand(OnShowChanges, () => SelectedItem?.ChangeCount > 0);
            }
        }

        public ICommand RemoveCommand
        {
            get
            {
                return new DelegateCommand(OnRemove, () => SelectedItem != null);
            }
        }

        public FolderNotificationRunVm SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                if (Equals(value, _selectedItem))
                {
                    return;
                }

                _selectedItem = value;
                RaisePropertyChanged();
            }
        }

        private void OnShowError()
        {
            if (SelectedItem?.ErrorMsg == null)
            {
                return;
            }

            Dialog.SubDialogOverlay.ShowDialog(
                new TextMessageDialogViewModel(
                    SelectedItem.ErrorMsg,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error));
        }

        private void OnShowChanges()
        {
            if (SelectedItem == null || SelectedItem.ChangeCount == 0)
            {
                return;
            }

            Dialog.SubDialogOverlay.ShowDialog(
                new TextMessageDialogViewModel(
                    SelectedItem.ChangesText,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information));
        }

        protected override Task OnLoaded()
        {
            TriggerService.Subscribe<FolderNotificationUpdated>(this, OnFolderNotificationUpdated);
            return base.OnLoaded();
        }

        protected override Task OnClosing(CancelEventArgs args)
        {
            TriggerService.UnsubscribeFromAll(this);
            return base.OnClosing(args);
        }

        /// <summary>
        /// Asks a Yes/No question in the sub-dialog overlay and waits for it to close before
        /// reading dlg.Result, so any answer other than Yes leaves the history untouched. Removal
        /// sends both the parent notification's model and the run's model, and a failure is shown
        /// as an error dialog rather than thrown further.
        /// </summary>
        private async void OnRemove()
        {
            if (SelectedItem == null)
            {
                return;
            }

            var dlg = new TextMessageDialogViewModel(
                "Remove this run from the history?",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            await Dialog.SubDialogOverlay.ShowDialog(dlg);

            if (dlg.Result != MessageBoxResult.Yes)
            {
                return;
            }

            try
            {
                await FolderNotificationRequestsService.RemoveRun(_folderNotificationItemVm.Model, SelectedItem.Model);
            }
            catch (Exception exc)
            {
                await Dialog.SubDialogOverlay.ShowDialog(DialogsUtil.ErrorV2(exc, "FolderNotificationHistoryDialogVm", nameof(OnRemove)));
            }
        }

        /// <summary>
        /// Updates for other notifications are ignored. Raising the change for Items makes the view
        /// read the property again and so get newly built rows; after a 50 ms pause the first row
        /// is selected through GuiUtils.Invoke, which replaces the previous selection.
        /// </summary>
        private async void OnFolderNotificationUpdated(FolderNotificationUpdated obj)
        {
            if (obj.Item.Id != _folderNotificationItemVm.Id)
            {
                return;
            }

            RaisePropertyChanged(() => Items);

            await Task.Delay(50);
            GuiUtils.Invoke(() => { Dialog.ListView.SelectedIndex = 0; }, true);
        }
    }
}
