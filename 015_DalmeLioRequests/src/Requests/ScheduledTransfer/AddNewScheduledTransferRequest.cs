using MediatR;
using DalmeLio.Models.ScheduledTransfer;

namespace DalmeLio.Requests.Requests.ScheduledTransfer
{
    /// <summary>
    /// Stores a new scheduled transfer; the reply is its new id. RunImmediately starts a first run
    /// right after.
    /// </summary>
    public class AddNewScheduledTransferRequest : IRequest<string>
    {
        public ScheduledTransferItem Model { get; set; }

        public bool RunImmediately { get; set; }
    }
}
