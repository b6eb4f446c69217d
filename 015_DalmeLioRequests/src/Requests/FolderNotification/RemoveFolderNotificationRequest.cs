using MediatR;

namespace DalmeLio.Requests.Requests.FolderNotification
{
    /// <summary>
    /// Identifies the folder watch to delete by its id alone.
    /// </summary>
    public class RemoveFolderNotificationRequest : IRequest
    {
        public string Id { get; set; }
    }
}
