using MediatR;

namespace DalmeLio.Requests.Notifications.ScheduledTransfer
{
    /// <summary>
    /// Pushed after the scheduled transfer with this id was deleted.
    /// </summary>
    public class ScheduledTransferItemRemoved : INotification
    {
        public string Id { get; set; }
    }
}
