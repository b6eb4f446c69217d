using MediatR;
using DalmeLio.Models.ScheduledTransfer;

namespace DalmeLio.Requests.Notifications
{
    /// <summary>
    /// Asks for this scheduled transfer to be deleted (for example when the plan no longer allows
    /// them).
    /// </summary>
    public class ScheduledTransferRemovedNotification : INotification
    {
        public ScheduledTransferItem Item { get; set; }
    }
}
