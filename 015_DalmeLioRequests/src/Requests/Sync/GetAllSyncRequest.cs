/*
 * Parameterless MediatR request whose handler returns all sync items as a list.
 */
using System.Collections.Generic;
using MediatR;
using DalmeLio.Models.Sync;

namespace DalmeLio.Requests.Requests.Sync
{
    public class GetAllSyncRequest : IRequest<List<SyncItem>>
    {
    }
}
