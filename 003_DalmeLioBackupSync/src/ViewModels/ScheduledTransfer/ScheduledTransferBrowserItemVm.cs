/*
 * Shows scheduled transfers as a pinnable browser item: it opens the scheduled-transfer dialog,
 * displays a badge with the active transfer count, and offers an Unpin toolbar action. The
 * browser, trigger, requests and settings services arrive as settable properties and must be in
 * place before OnBuiltUp runs. OnBuiltUp subscribes to ScheduledTransferItemUpdated and loads the
 * first badge value, each later update reloads it, and OnBrowserClose removes the subscription
 * again.
 */
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Settings;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Models.ScheduledTransfer;
using DalmeLio.Requests.Notifications.ScheduledTransfer;
using DalmeLio.Requests.Services;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System.Windows;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer
{
    public class ScheduledTransferBrowserItemVm : BrowserDialogItemViewModel, IBuildUpInitialize
    {
        #region Data

        private ScheduledTransferDialogVm _dlg;
        /// <summary>
        /// Built on first read of TreeViewToolbar and reused after that, so the Unpin menu item and
        /// its command are created once per item.
        /// </summary>
        private System.Collections.Generic.IEnumerable<MenuItem> _treeViewToolbar;

        #endregion Data

        #region Construction

        public ScheduledTransferBrowserItemVm() : base("Schedule")
        {
        }

        #endregion

        #region Overrides

        public override string Name => Loc.Get("ScheduledTransfer.Main.Title");

        #endregion

        #region IBuildUpInitialize

        public BrowserViewModel ParentBrowser { get; set; }

        public ITriggerService TriggerService { get; set; }

        public IScheduledTransferRequestsService ScheduledTransferRequestsService { get; set; }

        public ISettingsService SettingsService { get; set; }

        public override System.Collections.Generic.IEnumerable<MenuItem> TreeViewToolbar => _treeViewToolbar ??=
        [
            MenuItemFactory.Create("Unpin", new DelegateCommand(OnUnpin), FlatIcon.Get("UnpinIcon")?.Resize(16, 16))
        ];

        /// <summary>
        /// Asks for confirmation only when a parent browser is set; without one the item is
        /// unpinned at once. Unpinning just clears the pinned flag in the browser settings.
        /// </summary>
        private async void OnUnpin()
        {
            if (ParentBrowser != null)
            {
                var dlg = new NeatView.ViewModels.TextMessageDialogViewModel(Loc.Get("Browser.Home.Unpin.Message", Name),
                    System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                await ParentBrowser.DialogOverlay.ShowDialog(dlg);
                // Any answer other than Yes, including closing the dialog, leaves the item pinned.
                if (dlg.Result != System.Windows.MessageBoxResult.Yes)
                    return;
            }

            var stgs = this.SettingsService.GetSettings<SettingsBrowser>();
            stgs.IsScheduledTransferItemPinned = false;
        }

        /// <summary>
        /// Read only inside CreateDialog, so a dialog that is already open keeps the list it was
        /// given.
        /// </summary>
        public System.Collections.Generic.List<ScheduledTransferItem> FilterByMissedScheduledTransfers { get; set; }

        public override DialogViewModel CreateDialog()
        {
            // A new dialog is built on every call and _dlg is overwritten with it.
            _dlg = DalmeLio.Core.Misc.ContainerExtensions.BuildUp(new ScheduledTransferDialogVm());
            _dlg.FilterByMissedScheduledTransfers = FilterByMissedScheduledTransfers;
            return _dlg;
        }

        protected override object GetFolderIcon()
        {
            return FlatIcon.Get("ScheduleIconBadge");
        }

        public override void OnBrowserClose()
        {
            // Drops this item's trigger subscriptions so updates stop reloading the badge after
            // the browser is gone.
            TriggerService.UnsubscribeFromAll(this);
            base.OnBrowserClose();
        }

        public async void OnBuiltUp()
        {
            TriggerService.Subscribe<ScheduledTransferItemUpdated>(this, OnScheduledTransferItemUpdated);
            // The subscription is made before the first count is loaded, so an update arriving
            // during the load triggers a further reload.
            CountBadgeValue = await ScheduledTransferRequestsService.GetActiveCount();
        }

        /// <summary>
        /// The notification's payload is ignored; the count is always queried again from the
        /// requests service.
        /// </summary>
        private async void OnScheduledTransferItemUpdated(ScheduledTransferItemUpdated obj)
        {
            CountBadgeValue = await ScheduledTransferRequestsService.GetActiveCount();
        }

        #endregion
    }
}
