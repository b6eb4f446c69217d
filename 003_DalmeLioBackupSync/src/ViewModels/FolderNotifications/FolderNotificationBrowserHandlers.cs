/*
 * Handles the notification a browser raises when the user asks to create a folder notification for
 * its selected items. An empty selection does nothing. Otherwise, work passed to GuiUtils.Invoke
 * builds a wizard context with the monitored folder already filled in and shows a wizard dialog in
 * the browser's dialog overlay. When that dialog completes, the overlay created here is disposed.
 * If the wizard gave the item an Id, a trigger is pushed to open the folder notification dialog
 * with that item selected. Handle returns a completed task without waiting for the dialog.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.BackupSync.ViewModels.FolderNotifications.Wizard;
using DalmeLio.Browser.Notifications;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Models.FolderNotification;
using MediatR;
using NeatView.Misc;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications
{
    [Obfuscation(Exclude = true, Feature = "renaming")]
    public class FolderNotificationBrowserHandlers :
        INotificationHandler<CreateFolderNotificationFromBrowser>
    {
        private readonly FolderNotificationViewModelService _folderNotificationViewModelService;
        private readonly ITriggerService _triggerService;

        public FolderNotificationBrowserHandlers(FolderNotificationViewModelService folderNotificationViewModelService,
            ITriggerService triggerService)
        {
            _folderNotificationViewModelService = folderNotificationViewModelService;
            _triggerService = triggerService;
        }

        public Task Handle(CreateFolderNotificationFromBrowser notification, CancellationToken cancellationToken)
        {
            // An empty selection returns before any overlay or wizard is created.
            if (!notification.Items.Any())
            {
                return Task.CompletedTask;
            }

            GuiUtils.Invoke(() =>
            {
                var overlay = NeatView.Controls.SubDialogOverlay.GetDialogsOverlay().Create();
                // The first selected directory is monitored, and the browser's current folder is
                // the fallback. For example, a file plus a directory selects that directory, while
                // two files select the current folder. The parent is always the current folder.
                var monitoredFolder = notification.Items.FirstOrDefault(c => c.Model.IsDirectory)?.Model ?? notification.Folder.Model;
                var wizard = new FolderNotificationAddNewWizardContext
                {
                    Overlay = overlay, FolderNotificationItem = { MonitoredFolder = monitoredFolder, MonitoredFolderParent = notification.Folder.Model }
                };
                // The first wizard page gets the service's Items collection as it is at this
                // moment.
                wizard.WizardDialog = new NeatView.ViewModels.WizardViewModel(
                    new FolderNotificationsSourceTargetItemsPageVm(wizard, _folderNotificationViewModelService.Items)
                        .BuildUp());
                var wizardDialog = new NeatView.ViewModels.WizardDialogViewModel(wizard);
                notification.Browser.DialogOverlay.ShowDialog(
                        wizardDialog)
                    .ContinueWith(task =>
                    {
                        overlay.Dispose();
                        // A non-null Id is how the handler tells that the wizard saved an item. If
                        // the dialog ends without one, only the overlay is disposed.
                        if (wizard.FolderNotificationItem.Id != null)
                        {
                            task = _triggerService.Push(new OpenFolderNotificationDialogNotification
                            {
                                FolderNotificationToSelectId = wizard.FolderNotificationItem.Id,
                                BrowserVm = notification.Browser
                            });
                        }
                    }, cancellationToken);
            });

            return Task.CompletedTask;
        }
    }
}
