/*
 * Exposes folder notification operations by sending one MediatR request or command per call and
 * returning the mediator's task. It follows the same add, update, remove run, remove, run and
 * count pattern as the backup service, with no Stop operation. All results, such as the string
 * from Add, the flag and the active count, come from the handlers.
 */
using System.Threading.Tasks;
using DalmeLio.Requests.Requests.FolderNotification;
using MediatR;
using System.Collections.Generic;
using DalmeLio.Models.FolderNotification;

namespace DalmeLio.Requests.Services.Implementation
{
    public class FolderNotificationRequestsService : RequestServiceBase, IFolderNotificationRequestsService
    {
        public FolderNotificationRequestsService(IMediator mediator) : base(mediator)
        {

        }

        /// <summary>
        /// RunImmediately is forwarded with the model so the handler can run the new item when it
        /// is added.
        /// </summary>
        public Task<string> Add(FolderNotificationItem model, bool runImmediately)
        {
            return Mediator.Send(new AddNewFolderNotificationRequest { Model = model, RunImmediately = runImmediately });
        }

        /// <summary>
        /// OldModel is optional and reaches the handler as null when omitted.
        /// </summary>
        public Task Update(FolderNotificationItem model, FolderNotificationItem oldModel = null)
        {
            return Mediator.Send(new UpdateFolderNotificationRequest { Model = model, OldModel = oldModel });
        }

        /// <summary>
        /// Sends the item and the run together so the handler can locate that run inside the item.
        /// </summary>
        public Task RemoveRun(FolderNotificationItem model, FolderNotificationRun run)
        {
            return Mediator.Send(new RemoveFolderNotificationRunRequest { Model = model, Run = run });
        }

        public Task Remove(string id)
        {
            return Mediator.Send(new RemoveFolderNotificationRequest { Id = id });
        }

        public Task Run(string id)
        {
            return Mediator.Send(new RunFolderNotificationCommand { Id = id });
        }

        /// <summary>
        /// The flag is computed by the handler; this method only asks for it.
        /// </summary>
        public Task<bool> HasScheduledFolderNotifications()
        {
            return Mediator.Send(new HasScheduledFolderNotificationsRequest());
        }

        /// <summary>
        /// Returns the count reported by the handler for active folder notifications.
        /// </summary>
        public Task<int> GetActiveCount()
        {
            return Mediator.Send(new GetActiveFolderNotificationsCount());
        }

        public Task<List<FolderNotificationItem>> GetAll()
        {
            return Mediator.Send(new GetAllFolderNotificationRequest());
        }
    }
}
