/*
 * MediatR request with no result carrying the sync item to update.
 */
using MediatR;
using DalmeLio.Models.Sync;

namespace DalmeLio.Requests.Requests.Sync
{
    public class UpdateSyncRequest : IRequest
    {
        public SyncItem Model { get; set; }
    }
}
