using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Browser;
using DalmeLio.Browser.UI.Tabs.DualPanel;
using MediatR;
using DalmeLio.Core.Models.Notifications;
using NeatView.Misc;

namespace DalmeLio.Services.Handlers
{
    public class FolderNotificationHandlers : INotificationHandler<OpenFolderNotification>
    {
        public Task Handle(OpenFolderNotification notification, CancellationToken cancellationToken)
        {
            // Marshals onto the UI thread, since the panel is a WPF object; Task.CompletedTask is
            // returned without waiting for the folder to open.
            GuiUtils.Invoke(() => MainWindow.Current.SelectedPanel.OpenFolder(notification.Folder), true);

            return Task.CompletedTask;
        }
    }
}
