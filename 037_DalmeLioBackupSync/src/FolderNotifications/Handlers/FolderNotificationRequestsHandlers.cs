/*
 * Maps each folder notification request or command that arrives through MediatR onto one call of
 * the folder notification service, unpacking the request fields that call needs. Queries return
 * the service's task or result unchanged. Requests with no result await the service call and then
 * return Unit.Value. Request types with no result are listed under both the single-argument and
 * the Unit-returning handler interface. Cancellation tokens are not forwarded to the service.
 */
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Models.FolderNotification;
using DalmeLio.Requests.Requests.FolderNotification;
using DalmeLio.BackupSync.FolderNotifications.Services;
using MediatR;
using Serilog;

namespace DalmeLio.BackupSync.FolderNotifications.Handlers;

[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "UnusedType.Global")]
[Obfuscation(Exclude = true, Feature = "renaming")]
public class
    FolderNotificationRequestsHandlers : BaseRequestHandler, IRequestHandler<AddNewFolderNotificationRequest, string>, IRequestHandler<GetAllFolderNotificationRequest, System.Collections.Generic.List<FolderNotificationItem>>, IRequestHandler<RemoveFolderNotificationRequest>, IRequestHandler<RemoveFolderNotificationRequest, Unit>,
    IRequestHandler<HasScheduledFolderNotificationsRequest, bool>, IRequestHandler<RemoveFolderNotificationRunRequest>, IRequestHandler<RemoveFolderNotificationRunRequest, Unit>, IRequestHandler<GetActiveFolderNotificationsCount, int>, IRequestHandler<RunFolderNotificationCommand>, IRequestHandler<RunFolderNotificationCommand, Unit>,
    IRequestHandler<UpdateFolderNotificationRequest>, IRequestHandler<UpdateFolderNotificationRequest, Unit>
{
    private readonly IFolderNotificationService _folderNotificationService;

    public FolderNotificationRequestsHandlers(IFolderNotificationService folderNotificationService, ILogger logger) : base(logger)
    {
        _folderNotificationService = folderNotificationService;
    }

    public Task<string> Handle(AddNewFolderNotificationRequest request, CancellationToken cancellationToken)
    {
        // The model and the RunImmediately flag go to Add together. The string result is whatever
        // the service returns for the new item.
        return _folderNotificationService.Add(request.Model, request.RunImmediately);
    }

    public async Task<Unit> Handle(RemoveFolderNotificationRequest request, CancellationToken cancellationToken)
    {
        await _folderNotificationService.Remove(request.Id);
        // Unit.Value marks completion. It is returned only after Remove has finished, so a failure
        // in Remove surfaces to the sender.
        return Unit.Value;
    }

    public Task<System.Collections.Generic.List<FolderNotificationItem>> Handle(GetAllFolderNotificationRequest request, CancellationToken cancellationToken)
    {
        return _folderNotificationService.GetAll();
    }

    public Task<int> Handle(GetActiveFolderNotificationsCount request, CancellationToken cancellationToken)
    {
        return _folderNotificationService.GetActiveCount();
    }

    public async Task<Unit> Handle(UpdateFolderNotificationRequest request, CancellationToken cancellationToken)
    {
        // The edited model and the request's OldModel both go to Update. The retention cleaning
        // job calls the same Update with null as the old model.
        await _folderNotificationService.Update(request.Model, request.OldModel);
        return Unit.Value;
    }

    public async Task<Unit> Handle(RunFolderNotificationCommand request, CancellationToken cancellationToken)
    {
        // The command carries only an id, and the service resolves the item from it.
        await _folderNotificationService.Run(request.Id);
        return Unit.Value;
    }

    public async Task<Unit> Handle(RemoveFolderNotificationRunRequest request, CancellationToken cancellationToken)
    {
        // Both the parent model and the run to drop come from the request.
        await _folderNotificationService.RemoveRun(request.Model, request.Run);
        return Unit.Value;
    }

    public async Task<bool> Handle(HasScheduledFolderNotificationsRequest request, CancellationToken cancellationToken)
    {
        // The service's answer is awaited and returned as is.
        return await _folderNotificationService.HasScheduledFolderNotifications();
    }
}
