/*
 * Shows the run history of one scheduled transfer and lets the user view a run's error, remove a
 * run or open the transfer's target folder. Items wraps each run of the transfer view model in a
 * ScheduledTransferRunVm, and SelectedItem decides both whether the details panel shows and which
 * commands are enabled. While the dialog is open it listens for ScheduledTransferItemUpdated
 * pushes through TriggerService. It subscribes in OnLoaded and drops every subscription for this
 * instance in OnClosing. A matching update rebinds Items and selects the first row. Removal goes
 * through ScheduledTransferRequestsService behind a busy overlay.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DalmeLio.BackupSync.Views.ScheduledTransfer;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Services;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.Requests.Notifications.ScheduledTransfer;
using DalmeLio.Requests.Services;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Dialogs
{
    public class ScheduledTransferHistoryDialogVm : DialogViewModel<ScheduledTransferHistoryDialog>
    {
        private readonly ScheduledTransferItemVm _scheduledTransferItemVm;

        public ScheduledTransferHistoryDialogVm(ScheduledTransferItemVm scheduledTransferItemVm)
        {
            _scheduledTransferItemVm = scheduledTransferItemVm;
        }

        public ITriggerService TriggerService { get; set; }
        public IScheduledTransferRequestsService ScheduledTransferRequestsService { get; set; }

        /// <summary>
        /// Rebuilt on every read, so each PropertyChanged for Items yields fresh wrapper objects.
        /// It is null when the transfer has no Runs list.
        /// </summary>
        public List<ScheduledTransferRunVm> Items => _scheduledTransferItemVm.Runs?.Select(c => new ScheduledTransferRunVm(c)).ToList();

        public override string Title => Loc.Get("ScheduledTransfer.History.Title", _scheduledTransferItemVm.Name);
        public override object Icon => FlatIcon.Get("BackupHistoryIcon");
        /// <summary>
        /// Each read returns a new command whose can-execute check reads the current selection,
        /// which is why the SelectedItem setter asks WPF to requery.
        /// </summary>
        public ICommand ShowErrorInfoCommand => new DelegateCommand(OnShowError, () => string.IsNullOrEmpty(SelectedItem?.ErrorMsg) == false);

        public ICommand RemoveCommand => new DelegateCommand(OnRemove, () => SelectedItem != null);
        
        public ICommand OpenTargetFolderCommand => new DelegateCommand(OnOpenTargetFolder, () => SelectedItem != null && _scheduledTransferItemVm.TargetFolder != null);

        private ScheduledTransferRunVm _selectedItem;
        public ScheduledTransferRunVm SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(value, _selectedItem))
                    return;
                _selectedItem = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => ShowDetailsPanel);
                // The commands check SelectedItem only when WPF requeries them. Without this call,
                // the error, remove and open-folder buttons would keep the enabled state of the
                // previous selection.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool ShowDetailsPanel => SelectedItem?.HasDetails ?? false;

        private void OnShowError()
        {
            if (SelectedItem?.ErrorMsg == null)
                return;
            Dialog.SubDialogOverlay.ShowDialog(new TextMessageDialogViewModel(SelectedItem.ErrorMsg, MessageBoxButton.OK, MessageBoxImage.Hand), false);
        }

        private void OnOpenTargetFolder()
        {
            var item = _scheduledTransferItemVm.TargetFolder;
            if (item == null)
                return;
            TriggerService.Push<RaiseFolderOpenNotification>(new RaiseFolderOpenNotification { Folder = item });
        }

        protected override Task OnLoaded()
        {
            TriggerService.Subscribe<ScheduledTransferItemUpdated>(this, OnScheduledTransferUpdated);
            return base.OnLoaded();
        }

        protected override Task OnClosing(CancelEventArgs args)
        {
            TriggerService.UnsubscribeFromAll(this);
            return base.OnClosing(args);
        }

        private async void OnRemove()
        {
            if (SelectedItem == null)
                return;
            var busyDlg = new BusyDialogViewModel(Loc.Get("ScheduledTransfer.History.Removing"));
            try
            {
                // This call is not awaited, so the removal request starts while the busy overlay
                // is showing. The overlay is closed on both the success and the failure path, and
                // on failure it closes before the error dialog appears.
                Dialog.SubDialogOverlay.ShowDialog(busyDlg, false);
                await ScheduledTransferRequestsService.RemoveRun(_scheduledTransferItemVm.Model, SelectedItem.Model);
                await busyDlg.Close(true);
            }
            catch (System.Exception e)
            {
                await busyDlg.Close(true);
                await Dialog.SubDialogOverlay.ShowDialog(DialogsUtil.ErrorV2(e, nameof(ScheduledTransferHistoryDialogVm), nameof(OnRemove)), false);
            }
        }

        private async void OnScheduledTransferUpdated(ScheduledTransferItemUpdated obj)
        {
            // Updates for other transfers are ignored by comparing Id. For a match, Items is
            // re-raised, and after a 50 ms pause index 0 is selected in the dialog's ListView
            // through GuiUtils.Invoke.
            if (obj.Item.Id != _scheduledTransferItemVm.Id)
                return;
            RaisePropertyChanged(() => Items);
            await Task.Delay(50);
            GuiUtils.Invoke(() => Dialog.ListView.SelectedIndex = 0, true);
        }
    }
}
