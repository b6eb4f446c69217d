/*
 * Forwards note operations to MediatR handlers, returning each send's task. Create returns a
 * NoteItem from its handler, and the other operations except GetAll identify a note by its string
 * id, so a caller normally needs the id from a created or listed note first.
 */
using DalmeLio.Models.Notes;
using DalmeLio.Requests.Requests.Notes;
using MediatR;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalmeLio.Requests.Services.Implementation
{
    public class NotesRequestsService : RequestServiceBase, INotesRequestsService
    {
        public NotesRequestsService(IMediator mediator) : base(mediator)
        {
        }

        public Task Update(string id, string content)
        {
            return Mediator.Send(new UpdateNoteCommand { Id = id, Content = content });
        }

        /// <summary>
        /// Category defaults to null, which is what the handler receives when the caller leaves it
        /// out.
        /// </summary>
        public Task<NoteItem> Create(string name, string category = null)
        {
            return Mediator.Send(new CreateNoteRequest { Name = name, Category = category });
        }

        /// <summary>
        /// Unlike Create, both name and category are required parameters here, though either may
        /// still be null.
        /// </summary>
        public Task Rename(string id, string name, string category)
        {
            return Mediator.Send(new RenameNoteCommand { Id = id, Name = name, Category = category });
        }

        /// <summary>
        /// Sends only the id, so the new starred state is decided by the handler, not passed in.
        /// </summary>
        public Task ToggleStar(string id)
        {
            return Mediator.Send(new ToggleStarCommand { Id = id });
        }

        public Task Delete(string id)
        {
            return Mediator.Send(new DeleteNoteCommand { Id = id });
        }

        public Task<List<NoteItem>> GetAll()
        {
            return Mediator.Send(new GetAllNotesRequests());
        }
    }
}
