/*
 * Prompt shown for a list of missed scheduled transfers with three choices: open a split-view
 * browser tab filtered to those transfers, run them all now, or dismiss. Each choice closes the
 * dialog with the result true. Both services are injected properties and must be set before View
 * Missed or Run Now is used.
 */
using System.Collections.Generic;
using System.Windows.Input;
using DalmeLio.BackupSync.Views.ScheduledTransfer;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Services;
using DalmeLio.Requests.Services;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Models.ScheduledTransfer;
using NeatView.ViewModels;
using NeatView.Misc;
using NeatView.Controls;
using NeatView.Controls.TabsControl;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Dialogs
{
    public class MissedScheduledTransfersAskDialogVm : DialogViewModel<MissedScheduledTransfersAskDialog>
    {
        /// <summary>
        /// Kept by reference and handed as-is to the browser item when View Missed is chosen.
        /// </summary>
        private readonly List<ScheduledTransferItem> _missedItems;

        public MissedScheduledTransfersAskDialogVm(List<DalmeLio.Models.ScheduledTransfer.ScheduledTransferItem> missedItems)
        {
            _missedItems = missedItems;
        }

        public DalmeLio.Requests.Services.IScheduledTransferRequestsService ScheduledTransferRequestsService { get; set; }
        public DalmeLio.Browser.Services.IBrowserViewModelService BrowserViewModelService { get; set; }

        public override string Title => Loc.Get("ScheduledTransfer.MissedDialog.Title");

        public override object Icon =>
            FlatIcon.Get("WarningIcon");

        public ICommand ViewMissedCommand =>
            new DelegateCommand(OnViewMissed);

        public ICommand RunNowCommand =>
            new DelegateCommand(OnRunNow);

        public ICommand DismissCommand =>
            new DelegateCommand(OnDismiss);

        private void OnViewMissed()
        {
            // The new browser item gets the missed list as its filter before the browser view
            // model is created from it, so the tab opens already filtered.
            var model = new ScheduledTransferBrowserItemVm().BuildUp();
            model.FilterByMissedScheduledTransfers = _missedItems;
            var browserViewModel = BrowserViewModelService.CreateInstance(model);
            browserViewModel.EnableSplitView = true;
            TabsControlManager.Instance.Open(browserViewModel);
            CloseDialog(true);
        }

        private void OnRunNow()
        {
            // Runs each missed transfer by Id in list order. An empty list simply closes the
            // dialog.
            foreach (var item in _missedItems)
            {
                ScheduledTransferRequestsService.Run(item.Id);
            }
            CloseDialog(true);
        }

        private void OnDismiss()
        {
            // Closes with the same true result as the other two actions, so a caller cannot tell a
            // dismissal apart by the result alone.
            CloseDialog(true);
        }
    }
}
