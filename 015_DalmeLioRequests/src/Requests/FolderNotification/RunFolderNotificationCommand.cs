using MediatR;

namespace DalmeLio.Requests.Requests.FolderNotification
{
    /// <summary>
    /// Checks the watched folder with this id now.
    /// </summary>
    public class RunFolderNotificationCommand : IRequest
    {
        public string Id { get; set; }
    }
}
