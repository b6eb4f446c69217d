using MediatR;

namespace DalmeLio.Requests.Requests.ScheduledTransfer
{
    /// <summary>
    /// Asks how many scheduled transfers are running right now.
    /// </summary>
    public class GetActiveScheduledTransfersCount : IRequest<int>
    {
    }
}
