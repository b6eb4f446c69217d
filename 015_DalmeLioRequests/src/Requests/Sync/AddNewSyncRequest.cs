/*
 * MediatR request that adds a sync item; its handler returns a string.
 */
using MediatR;
using DalmeLio.Models.Sync;

namespace DalmeLio.Requests.Requests.Sync
{
    public class AddNewSyncRequest : IRequest<string>
    {
        public SyncItem Model { get; set; }
    }
}
