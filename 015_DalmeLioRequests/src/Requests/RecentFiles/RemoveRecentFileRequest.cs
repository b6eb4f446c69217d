/*
 * MediatR request with no result that removes one recent file entry by id.
 */
using MediatR;

namespace DalmeLio.Requests.Requests.RecentFiles
{
    public class RemoveRecentFileRequest : IRequest
    {
        public string Id { get; set; }
    }
}
