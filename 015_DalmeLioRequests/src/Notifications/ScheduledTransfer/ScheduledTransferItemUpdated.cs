using MediatR;
using DalmeLio.Models.ScheduledTransfer;

namespace DalmeLio.Requests.Notifications.ScheduledTransfer
{
    /// <summary>
    /// Pushed after a scheduled transfer was saved with changes (settings, status or run history).
    /// </summary>
    public class ScheduledTransferItemUpdated : INotification
    {
        public ScheduledTransferItem Item { get; set; }
    }
}
