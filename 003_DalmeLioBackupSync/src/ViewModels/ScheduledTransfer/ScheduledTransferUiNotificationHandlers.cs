/*
 * Handles the browser's request to create a scheduled transfer from selected items by opening the
 * add-scheduled-transfer wizard on the GUI thread. The selected items and their folder seed the
 * wizard context, the source/target page starts the wizard, and after the dialog closes a new
 * transfer that has an Id causes a notification that opens the scheduled-transfer dialog with that
 * transfer selected. Handle returns a completed task right away, without waiting for the wizard.
 */
using System.Linq;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard;
using DalmeLio.Browser.Notifications;
using DalmeLio.Core.Services;
using DalmeLio.Core.Misc;
using MediatR;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer
{
    #region Notification handlers

    [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
    public class ScheduledTransferUiNotificationHandlers :
        INotificationHandler<CreateScheduledTransferFromBrowser>
    {
        private readonly ScheduledTransferViewModelService _scheduledTransferViewModelService;
        private readonly ITriggerService _triggerService;

        public ScheduledTransferUiNotificationHandlers(ScheduledTransferViewModelService scheduledTransferViewModelService, ITriggerService triggerService)
        {
            _scheduledTransferViewModelService = scheduledTransferViewModelService;
            _triggerService = triggerService;
        }

        public System.Threading.Tasks.Task Handle(CreateScheduledTransferFromBrowser notification,
            System.Threading.CancellationToken cancellationToken)
        {
            // An empty selection opens no wizard.
            if (!notification.Items.Any())
                return System.Threading.Tasks.Task.CompletedTask;

            NeatView.Misc.GuiUtils.Invoke(() =>
            {
                // This overlay is handed to the wizard context and disposed in the continuation
                // once the wizard dialog closes.
                var overlay = NeatView.Controls.SubDialogOverlay.GetDialogsOverlay().Create();
                // The wizard starts with the selected items as sources and the browser folder as
                // their parent.
                var wizardContext = new AddNewScheduledTransferWizardContext
                {
                    Overlay = overlay,
                    ScheduledTransferItem =
                    {
                        SourceItems = notification.Items.Select(c => c.Model).ToList(),
                        SourceParentFolder = notification.Folder.Model
                    },
                };
                
                // The source/target page is the wizard's first page and receives the existing
                // scheduled transfers from the view-model service.
                wizardContext.WizardDialog = new NeatView.ViewModels.WizardViewModel(
                    ContainerExtensions.BuildUp(
                        new ScheduledTransferSourceTargetItemsPageVm(wizardContext,
                            _scheduledTransferViewModelService.Items)));

                var dlg = new NeatView.ViewModels.WizardDialogViewModel(wizardContext);

                // The continuation runs after the wizard dialog closes, whether it was finished or
                // cancelled.
                notification.Browser.DialogOverlay.ShowDialog(dlg).ContinueWith(a =>
                {
                    overlay.Dispose();
                    // A non-null Id means the wizard produced a stored transfer; a cancelled
                    // wizard leaves it null and nothing more is opened.
                    if (wizardContext.ScheduledTransferItem.Id != null)
                    {
                        a = _triggerService.Push<OpenScheduledTransferDialogNotification>(
                            new OpenScheduledTransferDialogNotification
                            {
                                ScheduledTransferToSelectId = wizardContext.ScheduledTransferItem.Id,
                                BrowserVm = notification.Browser
                            });
                    }
                }, cancellationToken);
            }, true);

            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
    #endregion
}
