using MediatR;

namespace DalmeLio.Requests.Requests.Notes
{
    /// <summary>
    /// Sets the name and the category of the note with this id.
    /// </summary>
    public class RenameNoteCommand : IRequest
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Category { get; set; }
    }
}
