using MediatR;
using DalmeLio.Models.FolderNotification;

namespace DalmeLio.Requests.Requests.FolderNotification
{
    /// <summary>
    /// Saves a changed folder watch. OldModel, when given, is the state before the change, used to
    /// decide whether the schedule has to be rebuilt.
    /// </summary>
    public class UpdateFolderNotificationRequest : IRequest
    {
        public FolderNotificationItem Model { get; set; }

        public FolderNotificationItem OldModel { get; set; }
    }
}
