/*
 * Relays three application-wide notifications to the folder notification service: removal of a
 * storage account, the end of a folder notification run, and the full UI finishing start-up. Each
 * handler returns the service's task directly, so the mediator waits for the service work and sees
 * its exceptions. The cancellation tokens are not passed on.
 */
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models.Notifications.Account;
using DalmeLio.Requests.Notifications.FolderNotification;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.BackupSync.FolderNotifications.Services;
using MediatR;
using Serilog;

namespace DalmeLio.BackupSync.FolderNotifications.Handlers;

[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "UnusedType.Global")]
[Obfuscation(Exclude = true, Feature = "renaming")]
public class FolderNotificationNotificationHandlers : BaseRequestHandler, INotificationHandler<StorageRemoved>, INotificationHandler<FolderNotificationEnded>, INotificationHandler<FullUiInitialized>
{
    private readonly IFolderNotificationService _folderNotificationService;

    public FolderNotificationNotificationHandlers(ILogger logger, IFolderNotificationService folderNotificationService) : base(logger)
    {
        _folderNotificationService = folderNotificationService;
    }

    public Task Handle(StorageRemoved notification, CancellationToken cancellationToken)
    {
        // Only the removed account's ID is handed to the service, not the whole account.
        return _folderNotificationService.EnsureDeleted(notification.Account.ID);
    }

    public Task Handle(FullUiInitialized notification, CancellationToken cancellationToken)
    {
        // Service initialization is tied to this notification, so Init runs only once the full UI
        // has reported that it is ready.
        return _folderNotificationService.Init();
    }

    public Task Handle(FolderNotificationEnded notification, CancellationToken cancellationToken)
    {
        // The item and the run that ended are taken from the notification published by
        // SendFolderNotificationEnded.
        return _folderNotificationService.OnFolderNotificationEnded(notification.FolderNotification, notification.FolderNotificationRun);
    }
}
