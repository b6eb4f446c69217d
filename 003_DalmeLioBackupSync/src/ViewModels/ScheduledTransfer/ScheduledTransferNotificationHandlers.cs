/*
 * Reacts to the MissedScheduledTransferRunsFound notification by asking the user, on the GUI
 * thread, what to do with the missed scheduled transfers. Handle only passes the work to
 * GuiUtils.Invoke and contains no await itself. The actual dialog is built and shown in
 * HandleMissedScheduledTransfers.
 */
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Dialogs;
using DalmeLio.Requests.Notifications.ScheduledTransfer;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer
{
    #region Notification handlers

    [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
    public class ScheduledTransferNotificationHandlers : DalmeLio.Core.Base.BaseRequestHandler,
        MediatR.INotificationHandler<MissedScheduledTransferRunsFound>
    {
        public ScheduledTransferNotificationHandlers(Serilog.ILogger logger) : base(logger)
        {
        }

        public async System.Threading.Tasks.Task Handle(MissedScheduledTransferRunsFound notification,
            System.Threading.CancellationToken cancellationToken)
        {
            // Dialog overlays are UI objects, so showing them is moved onto the GUI thread.
            NeatView.Misc.GuiUtils.Invoke(async () =>
            {
                await HandleMissedScheduledTransfers(notification.ScheduledTransfers);
            }, true);
        }

        private async System.Threading.Tasks.Task HandleMissedScheduledTransfers(
            System.Collections.Generic.List<DalmeLio.Models.ScheduledTransfer.ScheduledTransferItem> missedItems)
        {
            // Each notification gets its own sub-dialog overlay, on which the question dialog,
            // wrapped as a title dialog, is shown and awaited.
            var overlay = NeatView.Controls.SubDialogOverlay.GetDialogsOverlay().Create();
            var dlg = DalmeLio.Core.Misc.ContainerExtensions.BuildUp(
                new MissedScheduledTransfersAskDialogVm(missedItems));
            await overlay.ShowDialog(NeatView.Misc.DialogsUtil.AsTitleDialog(dlg, false));
        }
    }

    #endregion
}
