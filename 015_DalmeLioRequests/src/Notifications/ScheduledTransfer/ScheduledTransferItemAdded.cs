using MediatR;
using DalmeLio.Models.ScheduledTransfer;

namespace DalmeLio.Requests.Notifications.ScheduledTransfer
{
    /// <summary>
    /// Pushed after a new scheduled transfer was stored.
    /// </summary>
    public class ScheduledTransferItemAdded : INotification
    {
        public ScheduledTransferItem Item { get; set; }
    }
}
