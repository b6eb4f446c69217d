/*
 * Forwards recent file operations to MediatR: removing one entry by id, clearing all entries, or
 * listing them, each returning the mediator's task.
 */
using DalmeLio.Models.RecentFiles;
using DalmeLio.Requests.Requests.RecentFiles;
using MediatR;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalmeLio.Requests.Services.Implementation
{
    public class RecentFilesRequestsService : RequestServiceBase, IRecentFilesRequestsService
    {
        public RecentFilesRequestsService(IMediator mediator) : base(mediator)
        {
        }

        public Task Remove(string id)
        {
            return Mediator.Send(new RemoveRecentFileRequest { Id = id });
        }

        /// <summary>
        /// Sends a parameterless request, so clearing applies to every recent file entry the
        /// handler manages.
        /// </summary>
        public Task RemoveAll()
        {
            return Mediator.Send(new RemoveAllRecentFilesRequest());
        }

        public Task<List<RecentFileItem>> GetAll()
        {
            return Mediator.Send(new GetAllRecentFilesRequest());
        }
    }
}
