using MediatR;
using DalmeLio.Core.Models;

namespace DalmeLio.Requests.Requests.Favorites
{
    /// <summary>
    /// Removes the entry from the favourites.
    /// </summary>
    public class RemoveFromFavoritesRequest : IRequest
    {
        public FileEntryBase Item { get; set; }
    }
}
