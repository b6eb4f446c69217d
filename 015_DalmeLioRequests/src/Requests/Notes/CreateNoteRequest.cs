using MediatR;
using DalmeLio.Models.Notes;

namespace DalmeLio.Requests.Requests.Notes
{
    /// <summary>
    /// Creates an empty note; the reply is the stored note.
    /// </summary>
    public class CreateNoteRequest : IRequest<NoteItem>
    {
        public string Name { get; set; }

        public string Category { get; set; }
    }
}
