using MediatR;

namespace DalmeLio.Requests.Requests.FolderNotification
{
    /// <summary>
    /// Asks how many folder checks are running right now.
    /// </summary>
    public class GetActiveFolderNotificationsCount : IRequest<int>
    {
    }
}
