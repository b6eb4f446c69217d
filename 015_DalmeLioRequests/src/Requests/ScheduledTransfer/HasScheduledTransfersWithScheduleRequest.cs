using MediatR;

namespace DalmeLio.Requests.Requests.ScheduledTransfer
{
    /// <summary>
    /// Asks whether any scheduled transfer that is not paused runs on a schedule.
    /// </summary>
    public class HasScheduledTransfersWithScheduleRequest : IRequest<bool>
    {
    }
}
