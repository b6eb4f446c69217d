/*
 * Maps sync add, remove, list and update calls to MediatR requests and returns each mediator task;
 * the string from Add and the list come from the handlers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using DalmeLio.Models.Sync;
using DalmeLio.Requests.Requests.Sync;

using MediatR;

namespace DalmeLio.Requests.Services.Implementation
{
    public class SyncRequestsService : RequestServiceBase, ISyncRequestsService
    {
        public SyncRequestsService(IMediator mediator) : base(mediator)
        {
        }

        public Task<string> Add(SyncItem model)
        {
            return Mediator.Send(new AddNewSyncRequest { Model = model });
        }

        public Task Remove(string id)
        {
            return Mediator.Send(new RemoveSyncRequest { Id = id });
        }

        public Task<List<SyncItem>> GetAll()
        {
            return Mediator.Send(new GetAllSyncRequest());
        }

        /// <summary>
        /// Only the new model is sent; no previous version accompanies the update.
        /// </summary>
        public Task Update(SyncItem model)
        {
            return Mediator.Send(new UpdateSyncRequest { Model = model });
        }
    }
}
