/*
 * Offers three ways out of the missed-runs dialog, all working on the list passed to the
 * constructor: open a browser tab filtered to those notifications, start each of them now, or just
 * close. Every command closes the dialog with a true result, so the caller cannot tell the choices
 * apart from that result. Both service properties must be set before the view or run commands are
 * used.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Autofac;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Services;
using DalmeLio.BackupSync.Views.FolderNotifications;
using DalmeLio.Core.Misc;
using DalmeLio.Models.FolderNotification;
using DalmeLio.Requests.Services;
using NeatView.Controls;
using NeatView.Controls.TabsControl;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications.Dialogs
{
    /// <summary>
    /// Dialog shown when scheduled folder notifications missed their launch. The user may inspect
    /// the missed runs, trigger those folder notifications right away, or dismiss the dialog.
    /// </summary>
    public class FolderNotificationMissedAskDialogVm : DialogViewModel<FolderNotificationMissedAskDialog>
    {
        private readonly List<FolderNotificationItem> _missedFolderNotifications;

        public FolderNotificationMissedAskDialogVm(List<FolderNotificationItem> missedFolderNotifications)
        {
            _missedFolderNotifications = missedFolderNotifications;
        }

        public IFolderNotificationRequestsService FolderNotificationRequestsService { get; set; }

        public IBrowserViewModelService BrowserViewModelService { get; set; }

        public override string Title
        {
            get { return "Missed Folder Notification Runs"; }
        }

        public override object Icon
        {
            get { return FlatIcon.Get("WarningIcon"); }
        }

        public ICommand ViewMissedCommand
        {
            get { return new DelegateCommand(OnViewMissed); }
        }

        public ICommand RunNowCommand
        {
            get { return new DelegateCommand(OnRunNow); }
        }

        public ICommand DismissCommand
        {
            get { return new DelegateCommand(OnDismiss); }
        }

        private void OnViewMissed()
        {
            // The browser item is filtered to exactly the missed notifications and opened as a new
            // tab in split view before the dialog closes.
            var item = new FolderNotificationBrowserItemVm().BuildUp();
            item.FilterByMissedFolderNotifications = _missedFolderNotifications;

            var browser = BrowserViewModelService.CreateInstance(item);
            browser.EnableSplitView = true;

            TabsControlManager.Instance.Open(browser);

            CloseDialog(true);
        }

        private void OnRunNow()
        {
            // Run is called once per missed item, by Id. Its result is neither awaited nor read
            // here, so the dialog closes without waiting on the runs.
            foreach (var item in _missedFolderNotifications)
            {
                FolderNotificationRequestsService.Run(item.Id);
            }

            CloseDialog(true);
        }

        private void OnDismiss()
        {
            CloseDialog(true);
        }
    }
}
