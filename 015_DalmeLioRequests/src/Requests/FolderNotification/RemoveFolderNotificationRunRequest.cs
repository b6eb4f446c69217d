/*
 * MediatR request with no result that removes one run of a folder notification, carrying both the
 * owning item and the run to drop.
 */
using MediatR;
using DalmeLio.Models.FolderNotification;

namespace DalmeLio.Requests.Requests.FolderNotification
{
    public class RemoveFolderNotificationRunRequest : IRequest
    {
        public FolderNotificationItem Model { get; set; }

        public FolderNotificationRun Run { get; set; }
    }
}
