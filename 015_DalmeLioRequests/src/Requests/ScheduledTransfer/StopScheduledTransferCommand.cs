using MediatR;

namespace DalmeLio.Requests.Requests.ScheduledTransfer
{
    /// <summary>
    /// Asks the running scheduled transfer with this id to stop.
    /// </summary>
    public class StopScheduledTransferCommand : IRequest
    {
        public string Id { get; set; }
    }
}
