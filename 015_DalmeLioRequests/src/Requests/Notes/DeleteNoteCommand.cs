using MediatR;

namespace DalmeLio.Requests.Requests.Notes
{
    /// <summary>
    /// Deletes the note with this id.
    /// </summary>
    public class DeleteNoteCommand : IRequest
    {
        public string Id { get; set; }
    }
}
