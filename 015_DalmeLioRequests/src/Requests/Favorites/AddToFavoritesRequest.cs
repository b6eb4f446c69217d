using MediatR;
using DalmeLio.Core.Models;

namespace DalmeLio.Requests.Requests.Favorites
{
    /// <summary>
    /// Adds the entry to the favourites; adding one that is already there changes nothing.
    /// </summary>
    public class AddToFavoritesRequest : IRequest
    {
        public FileEntryBase Item { get; set; }
    }
}
