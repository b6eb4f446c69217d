/*
 * Starts the add-backup wizard when items are sent from the browser to create a backup. On the UI
 * thread it creates a sub-overlay and fills a wizard context with the chosen items and their
 * parent folder. It then shows the wizard in the browser's dialog overlay. When that dialog task
 * finishes, the overlay is disposed. If the backup now has an Id, an OpenBackupDialogNotification
 * is pushed to open the backup dialog with that backup selected. Handle returns a completed task
 * without waiting for the wizard.
 */
using DalmeLio.BackupSync.ViewModels.Backup.Wizard;
using DalmeLio.Browser.Notifications;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Services;
using DalmeLio.Core.Models;
using DalmeLio.Core.Misc;
using MediatR;
using NeatView.ViewModels;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NeatView.Controls;
using NeatView.Misc;

namespace DalmeLio.BackupSync.ViewModels.Backup
{
    [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
    public class BackupUiNotificationHandlers
        : INotificationHandler<CreateBackupFromBrowser>
    {
        private readonly BackupViewModelService _backupViewModelService;
        private readonly ITriggerService _triggerService;

        public BackupUiNotificationHandlers(BackupViewModelService backupViewModelService, ITriggerService triggerService)
        {
            _backupViewModelService = backupViewModelService;
            _triggerService = triggerService;
        }

        public Task Handle(CreateBackupFromBrowser notification, CancellationToken cancellationToken)
        {
            // With an empty selection no wizard is shown.
            if(!notification.Items.Any())
                return Task.CompletedTask;
            
            GuiUtils.Invoke(() =>
            {
                var overlay = SubDialogOverlay.GetDialogsOverlay().Create();
                // The nested BackupItem initializer sets properties on the BackupItem that the
                // context already holds; it does not assign a new object.
                var wizard = new AddNewWizardContext
                {
                    Overlay = overlay,
                    BackupItem =
                    {
                        SourceItems = notification.Items.Select(c => c.Model).ToList(),
                        SourceParentFolder = notification.Folder.Model
                    }
                };
            
                // The first page receives the backups already known to BackupViewModelService.
                var addNewWizardVm = new WizardViewModel(new SourceTargetItemsPageVm(wizard, _backupViewModelService.Items).BuildUp());
                wizard.WizardDialog = addNewWizardVm;
            
                var dlg = new WizardDialogViewModel(wizard);
                // The continuation runs once the dialog task completes, whether it succeeded or
                // faulted. It is skipped if cancellationToken is cancelled before it is scheduled.
                notification.Browser.DialogOverlay.ShowDialog(dlg).ContinueWith(a =>
                {
                    overlay.Dispose();
                    // A backup without an Id is not opened. The Push task is discarded rather than
                    // awaited.
                    if(wizard.BackupItem.Id != null)
                        _ = _triggerService.Push<OpenBackupDialogNotification>(new OpenBackupDialogNotification() { BackupToSelectId = wizard.BackupItem.Id, BrowserVm = notification.Browser });

                }, cancellationToken);
            }, true);
            
            return Task.CompletedTask;
        }
    }
}
