using MediatR;

namespace DalmeLio.Requests.Requests.Notes
{
    /// <summary>
    /// Flips the starred flag of the note with this id.
    /// </summary>
    public class ToggleStarCommand : IRequest
    {
        public string Id { get; set; }
    }
}
