using MediatR;

namespace DalmeLio.Requests.Requests.ScheduledTransfer
{
    /// <summary>
    /// Starts a run of the scheduled transfer with this id now.
    /// </summary>
    public class RunScheduledTransferCommand : IRequest
    {
        public string Id { get; set; }
    }
}
