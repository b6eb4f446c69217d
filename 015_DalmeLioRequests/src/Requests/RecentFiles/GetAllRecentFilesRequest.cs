/*
 * Parameterless MediatR request whose handler returns all recent file items as a list.
 */
using System.Collections.Generic;
using MediatR;
using DalmeLio.Models.RecentFiles;

namespace DalmeLio.Requests.Requests.RecentFiles
{
    public class GetAllRecentFilesRequest : IRequest<List<RecentFileItem>>
    {
    }
}
