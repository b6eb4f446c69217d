/*
 * MediatR request with no result that removes one sync item by id.
 */
using MediatR;

namespace DalmeLio.Requests.Requests.Sync
{
    public class RemoveSyncRequest : IRequest
    {
        public string Id { get; set; }
    }
}
