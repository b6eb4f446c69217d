/*
 * Routes three MediatR notifications to the scheduled transfer service. Removing a storage account
 * calls EnsureDeleted with that account's ID. Full UI initialization calls Init. The end of a run
 * passes the transfer and its run to OnScheduledTransferEnded. Each handler returns the service's
 * task directly, so MediatR awaits that work, and no handler uses the cancellation token.
 */
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.BackupSync.ScheduledTransfer.Services;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models.Notifications.Account;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.Requests.Notifications.ScheduledTransfer;
using MediatR;
using Serilog;

namespace DalmeLio.BackupSync.ScheduledTransfer.Handlers
{
    [Obfuscation(Exclude = true, Feature = "renaming")]
    public class ScheduledTransferNotificationHandlers : BaseRequestHandler,
        INotificationHandler<StorageRemoved>,
        INotificationHandler<ScheduledTransferEnded>,
        INotificationHandler<FullUiInitialized>
    {
        private readonly IScheduledTransferService _scheduledTransferService;

        public ScheduledTransferNotificationHandlers(
            ILogger logger,
            IScheduledTransferService scheduledTransferService)
            : base(logger)
        {
            _scheduledTransferService = scheduledTransferService;
        }

        public Task Handle(StorageRemoved notification, CancellationToken cancellationToken)
        {
            return _scheduledTransferService.EnsureDeleted(notification.Account.ID);
        }

        public Task Handle(FullUiInitialized notification, CancellationToken cancellationToken)
        {
            return _scheduledTransferService.Init();
        }

        public Task Handle(ScheduledTransferEnded notification, CancellationToken cancellationToken)
        {
            return _scheduledTransferService.OnScheduledTransferEnded(notification.ScheduledTransfer, notification.ScheduledTransferRun);
        }
    }
}
