/*
 * Browser tree entry for folder notifications that shows a badge with the count of active folder
 * notifications and opens the folder notification dialog. OnBuiltUp subscribes to
 * FolderNotificationUpdated and loads the first count, and every update fetches the count again.
 * OnBrowserClose removes that subscription. Any missed-run filter list set on this item is handed
 * to each dialog it creates.
 */
using System;
using System.Collections.Generic;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Models.FolderNotification;
using DalmeLio.Requests.Notifications.FolderNotification;
using DalmeLio.Requests.Services;
using NeatView.Controls;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications
{
    public class FolderNotificationBrowserItemVm : BrowserDialogItemViewModel, IBuildUpInitialize
    {

        private FolderNotificationDialogVm _dlg;
        public FolderNotificationBrowserItemVm() : base("Folder Notification")
        {
        }

        public DalmeLio.Core.Services.ITriggerService TriggerService { get; set; }
        public DalmeLio.Requests.Services.IFolderNotificationRequestsService FolderNotificationRequestsService { get; set; }
        public override string TreeViewNote => "BETA";
        public List<FolderNotificationItem> FilterByMissedFolderNotifications { get; set; }

        public override DialogViewModel CreateDialog()
        {
            // Each call builds a new dialog and replaces the previous reference.
            _dlg = new FolderNotificationDialogVm().BuildUp();
            // The same list object is shared, so clearing the filter in the dialog only nulls the
            // dialog's property and leaves this one set.
            _dlg.FilterByMissedFolderNotifications = FilterByMissedFolderNotifications;

            return _dlg;
        }


        protected override object GetFolderIcon()
        {
            return FlatIcon.Get("FolderNotificationIconBadge");
        }

       
        public override void OnBrowserClose()
        {
            // Removes the handler registered in OnBuiltUp so badge refreshes stop once the browser
            // closes.
            TriggerService.UnsubscribeFromAll(this);
            base.OnBrowserClose();
        }

        /// <summary>
        /// Subscribes before the first fetch, so an update that arrives during the await starts its
        /// own fetch, and the badge keeps whichever fetch finishes last. Both services must already
        /// be set, because neither is null-checked.
        /// </summary>
        public async void OnBuiltUp()
        {
            TriggerService.Subscribe<FolderNotificationUpdated>(this, OnFolderNotificationItemUpdated);
            CountBadgeValue = await FolderNotificationRequestsService.GetActiveCount();
        }

        private async void OnFolderNotificationItemUpdated(FolderNotificationUpdated obj)
        {
            CountBadgeValue = await FolderNotificationRequestsService.GetActiveCount();
        }
    }
}
