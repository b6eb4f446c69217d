using System.Collections.Generic;
using MediatR;
using DalmeLio.Models.ScheduledTransfer;

namespace DalmeLio.Requests.Notifications.ScheduledTransfer
{
    /// <summary>
    /// Pushed at start-up with every scheduled transfer whose missed runs the user should be told about.
    /// </summary>
    public class MissedScheduledTransferRunsFound : INotification
    {
        public List<ScheduledTransferItem> ScheduledTransfers { get; set; }
    }
}
