/*
 * MediatR request with no result that removes one scheduled transfer by id.
 */
using MediatR;

namespace DalmeLio.Requests.Requests.ScheduledTransfer
{
    public class RemoveScheduledTransferRequest : IRequest
    {
        public string Id { get; set; }
    }
}
