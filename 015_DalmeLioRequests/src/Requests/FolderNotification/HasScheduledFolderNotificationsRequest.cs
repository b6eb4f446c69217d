using MediatR;

namespace DalmeLio.Requests.Requests.FolderNotification
{
    /// <summary>
    /// Asks whether any folder watch that is not paused runs on a schedule.
    /// </summary>
    public class HasScheduledFolderNotificationsRequest : IRequest<bool>
    {
    }
}
