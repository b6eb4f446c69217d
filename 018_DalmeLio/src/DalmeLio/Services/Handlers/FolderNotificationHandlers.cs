/*
 * Handles OpenFolderNotification by passing its SourcePath to the hub window's OpenFilesOrFolder
 * through GuiUtils.Invoke, then returns an already completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Models.Notifications;
using MediatR;
using NeatView.Misc;

namespace DalmeLio.Services.Handlers
{
    public class FolderNotificationHandlers : INotificationHandler<OpenFolderNotification>
    {
        public Task Handle(OpenFolderNotification notification, CancellationToken cancellationToken)
        {
            GuiUtils.Invoke(() => CoreApp.GetHubWindow().OpenFilesOrFolder(notification.SourcePath), true);
            return Task.CompletedTask;
        }
    }
}
