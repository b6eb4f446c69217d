using MediatR;
using DalmeLio.Models.FolderNotification;

namespace DalmeLio.Requests.Requests.FolderNotification
{
    /// <summary>
    /// Stores a new folder watch; the reply is its new id. RunImmediately checks the folder right
    /// after.
    /// </summary>
    public class AddNewFolderNotificationRequest : IRequest<string>
    {
        public FolderNotificationItem Model { get; set; }

        public bool RunImmediately { get; set; }
    }
}
