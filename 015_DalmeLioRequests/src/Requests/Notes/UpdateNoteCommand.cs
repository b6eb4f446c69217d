using MediatR;

namespace DalmeLio.Requests.Requests.Notes
{
    /// <summary>
    /// Replaces the content of the note with this id.
    /// </summary>
    public class UpdateNoteCommand : IRequest
    {
        public string Id { get; set; }

        public string Content { get; set; }
    }
}
