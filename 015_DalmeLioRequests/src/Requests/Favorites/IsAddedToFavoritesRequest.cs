using MediatR;
using DalmeLio.Core.Models;

namespace DalmeLio.Requests.Requests.Favorites
{
    /// <summary>
    /// Asks whether the entry (same account, same path) is a favourite.
    /// </summary>
    public class IsAddedToFavoritesRequest : IRequest<bool>
    {
        public FileEntryBase Item { get; set; }
    }
}
