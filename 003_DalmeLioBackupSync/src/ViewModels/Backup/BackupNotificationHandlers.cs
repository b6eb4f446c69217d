/*
 * Responds to a MissedBackupRunsFound notification by showing, on the UI thread, a dialog that
 * asks what to do about the listed backups. Handle awaits nothing itself and finishes once
 * GuiUtils.Invoke returns. The dialog work happens in HandleMissedBackups.
 */
using Autofac;
using DalmeLio.Requests.Notifications.Backup;
using DalmeLio.Models.Backup;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.BackupSync.ViewModels.Backup.Dialogs;
using MediatR;
using Serilog;
using NeatView.Misc;
using NeatView.Controls;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DalmeLio.BackupSync.ViewModels.Backup
{
    [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
    public class BackupNotificationHandlers
        : BaseRequestHandler,
            INotificationHandler<MissedBackupRunsFound>
    {
        public BackupNotificationHandlers(ILogger logger)
            : base(logger)
        {
        }

        public async Task Handle(
            MissedBackupRunsFound notification,
            CancellationToken cancellationToken
        )
        {
            GuiUtils.Invoke(async () =>
            {
                await HandleMissedBackups(notification.Backups);
            }, true);
        }

        private async Task HandleMissedBackups(List<BackupItem> missedBackups)
        {
            // Each notification gets its own sub-overlay. The view model is built up and then
            // wrapped as a titled dialog before it is shown.
            var overlay = SubDialogOverlay.GetDialogsOverlay().Create();
            var vm = new MissedBackupsAskDialogVm(missedBackups).BuildUp();
            await overlay.ShowDialog(vm.AsTitleDialog());
        }
    }
}
