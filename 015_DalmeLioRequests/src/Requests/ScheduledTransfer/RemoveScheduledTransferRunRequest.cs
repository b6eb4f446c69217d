/*
 * MediatR request with no result that deletes a single run from a scheduled transfer, carrying the
 * owning item together with that run.
 */
using MediatR;
using DalmeLio.Models.ScheduledTransfer;

namespace DalmeLio.Requests.Requests.ScheduledTransfer
{
    public class RemoveScheduledTransferRunRequest : IRequest
    {
        public ScheduledTransferItem Model { get; set; }

        public ScheduledTransferRun Run { get; set; }
    }
}
