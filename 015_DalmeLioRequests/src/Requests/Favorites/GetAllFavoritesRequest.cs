using System.Collections.Generic;
using MediatR;
using DalmeLio.Core.Models;

namespace DalmeLio.Requests.Requests.Favorites
{
    /// <summary>
    /// Asks for every favourite entry, oldest first.
    /// </summary>
    public class GetAllFavoritesRequest : IRequest<List<FileEntryBase>>
    {
    }
}
