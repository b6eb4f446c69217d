using MediatR;
using DalmeLio.Models.ScheduledTransfer;

namespace DalmeLio.Requests.Notifications.ScheduledTransfer
{
    /// <summary>
    /// Pushed when a run of a scheduled transfer has ended and its final state was saved.
    /// </summary>
    public class ScheduledTransferEnded : INotification
    {
        public ScheduledTransferItem ScheduledTransfer { get; set; }

        public ScheduledTransferRun ScheduledTransferRun { get; set; }
    }
}
