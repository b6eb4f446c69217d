using MediatR;

namespace DalmeLio.Requests.Requests.Backup
{
    /// <summary>
    /// Asks whether any backup that is not paused runs on a schedule.
    /// </summary>
    public class HasScheduledBackupsRequest : IRequest<bool>
    {
    }
}
