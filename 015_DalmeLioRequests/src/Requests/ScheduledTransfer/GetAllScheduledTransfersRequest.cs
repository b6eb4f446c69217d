/*
 * Parameterless MediatR request whose handler returns every scheduled transfer item as a list.
 */
using System.Collections.Generic;
using MediatR;
using DalmeLio.Models.ScheduledTransfer;

namespace DalmeLio.Requests.Requests.ScheduledTransfer
{
    public class GetAllScheduledTransfersRequest : IRequest<List<ScheduledTransferItem>>
    {

    }
}
