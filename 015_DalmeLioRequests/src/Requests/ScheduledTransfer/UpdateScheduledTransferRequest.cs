using MediatR;
using DalmeLio.Models.ScheduledTransfer;

namespace DalmeLio.Requests.Requests.ScheduledTransfer
{
    /// <summary>
    /// Saves a changed scheduled transfer. OldModel, when given, is the state before the change,
    /// used to decide whether the schedule has to be rebuilt.
    /// </summary>
    public class UpdateScheduledTransferRequest : IRequest
    {
        public ScheduledTransferItem Model { get; set; }

        public ScheduledTransferItem OldModel { get; set; }
    }
}
