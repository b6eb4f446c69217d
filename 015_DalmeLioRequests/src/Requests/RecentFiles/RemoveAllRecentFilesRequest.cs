/*
 * Parameterless MediatR request with no result that clears every recent file entry.
 */
using MediatR;

namespace DalmeLio.Requests.Requests.RecentFiles
{
    public class RemoveAllRecentFilesRequest : IRequest
    {
    }
}
