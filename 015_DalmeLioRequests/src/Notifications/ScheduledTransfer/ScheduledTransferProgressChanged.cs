using MediatR;

namespace DalmeLio.Requests.Notifications.ScheduledTransfer
{
    /// <summary>
    /// Pushed while a scheduled transfer runs; Progress is the text to show next to it (empty when it ends).
    /// </summary>
    public class ScheduledTransferProgressChanged : INotification
    {
        public string ScheduledTransferId { get; set; }

        public string Progress { get; set; }
    }
}
