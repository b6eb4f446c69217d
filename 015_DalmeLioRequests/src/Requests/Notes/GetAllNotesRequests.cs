using System.Collections.Generic;
using MediatR;
using DalmeLio.Models.Notes;

namespace DalmeLio.Requests.Requests.Notes
{
    /// <summary>
    /// Asks for every note, most recently changed first.
    /// </summary>
    public class GetAllNotesRequests : IRequest<List<NoteItem>>
    {
    }
}
