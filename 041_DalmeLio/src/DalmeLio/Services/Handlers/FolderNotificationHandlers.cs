using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Browser;
using DalmeLio.Browser.UI.Tabs.DualPanel;
using MediatR;
using DalmeLio.Core.Models.Notifications;
using NeatView.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Requests.Notifications.Misc;

namespace DalmeLio.Services.Handlers
{
    public class FolderNotificationHandlers : INotificationHandler<OpenFolderNotification>
    {
        private readonly ITriggerService _triggerService;

        public FolderNotificationHandlers(ITriggerService triggerService)
        {
            _triggerService = triggerService;
        }

        public Task Handle(OpenFolderNotification notification, CancellationToken cancellationToken)
        {
            // A storage folder opens in a browser tab of the main window (MainWindowViewModel.OnRaiseFolderOpen, which
            // marshals onto the UI thread); a local path is opened by the shell.
            if (notification.Folder != null)
            {
                return _triggerService.Push(new RaiseFolderOpenNotification { Folder = notification.Folder, ItemsToSelect = notification.ItemsToSelect });
            }

            if (!string.IsNullOrEmpty(notification.LocalPath))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(notification.LocalPath) { UseShellExecute = true });
            }

            return Task.CompletedTask;
        }
    }
}
