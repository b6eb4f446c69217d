using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Requests.Notifications;
using DalmeLio.Requests.Requests.Backup;
using DalmeLio.Requests.Requests.ScheduledTransfer;
using MediatR;
using Serilog;

namespace DalmeLio.Requests.Handlers.Notifications
{
    /// <summary>
    /// Deletes the backup or scheduled transfer named by a removal notification (pushed, for
    /// example, when a downgrade of the plan no longer allows them). The deletion itself is the
    /// BackupSync module's ordinary remove request, so its job is unscheduled too.
    /// </summary>
    [Obfuscation(Exclude = true, Feature = "renaming")]
    public class ProfileRemovalHandlers :
        BaseRequestHandler,
        INotificationHandler<BackupRemovedNotification>,
        INotificationHandler<ScheduledTransferRemovedNotification>
    {
        private readonly IMediator _mediator;

        public ProfileRemovalHandlers(IMediator mediator, ILogger logger) : base(logger)
        {
            _mediator = mediator;
        }

        public async Task Handle(BackupRemovedNotification notification, CancellationToken cancellationToken)
        {
            var id = notification.Item?.Id;
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            await _mediator.Send(new RemoveBackupRequest { Id = id }, cancellationToken);
        }

        public async Task Handle(ScheduledTransferRemovedNotification notification, CancellationToken cancellationToken)
        {
            var id = notification.Item?.Id;
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            await _mediator.Send(new RemoveScheduledTransferRequest { Id = id }, cancellationToken);
        }
    }
}
