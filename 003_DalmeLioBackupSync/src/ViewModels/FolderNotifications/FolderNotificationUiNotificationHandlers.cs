/*
 * Handles the notification that missed folder notification runs were found. It creates a dialog
 * overlay and, through GuiUtils, shows an ask dialog listing the affected items.
 */
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.BackupSync.ViewModels.FolderNotifications.Dialogs;
using DalmeLio.BackupSync.ViewModels.FolderNotifications.Utils;
using DalmeLio.Core.Base;
using DalmeLio.Core.Dispatcher;
using DalmeLio.Core.Misc;
using DalmeLio.Models.FolderNotification;
using DalmeLio.Requests.Notifications.FolderNotification;
using MediatR;
using NeatView.Misc;
using Serilog;
using DelegateCommand = NeatView.Misc.DelegateCommand;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications
{
    [Obfuscation(Exclude = true, Feature = "renaming")]
    public class FolderNotificationUiNotificationHandlers : BaseRequestHandler,
        INotificationHandler<MissedFolderNotificationRunsFound>
    {
        public FolderNotificationUiNotificationHandlers(ILogger logger) : base(logger)
        {
        }

        /// <summary>
        /// Handle awaits nothing. It returns once the work is handed to GuiUtils.Invoke and does
        /// not wait for the user's answer.
        /// </summary>
        public async Task Handle(MissedFolderNotificationRunsFound notification, CancellationToken cancellationToken)
        {
            GuiUtils.Invoke(async () =>
            {
                await HandleMissedFolderNotifications(notification.FolderNotifications);
            });
        }

        private async Task HandleMissedFolderNotifications(
            System.Collections.Generic.List<FolderNotificationItem> missedFolderNotifications)
        {
            // A fresh overlay is created for each notification.
            var subLabelsDialog = NeatView.Controls.SubDialogOverlay.GetDialogsOverlay().Create();

            var missedFolderNotificationsVm = new FolderNotificationMissedAskDialogVm(missedFolderNotifications).BuildUp();
            // The ask dialog view model is wrapped as a titled dialog before being shown.
            await subLabelsDialog.ShowDialog(missedFolderNotificationsVm.AsTitleDialog());
        }
    }
}
