using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Requests.Requests.Favorites;

namespace DalmeLio.Requests.Services.Implementation
{
    /// <summary>
    /// The synchronous members the connection managers call while listing and moving entries.
    /// The favourite handlers finish without waiting on anything, so waiting on their result here
    /// does not block a thread.
    /// </summary>
    public partial class FavoritesRequestsService
    {
        /// <summary>
        /// Whether the entry at this path of this account is a favourite; favourites are keyed by
        /// account and path (the entry's GlobalId).
        /// </summary>
        public bool IsFavorited(string fullName, AccountBase account)
        {
            if (fullName == null || account == null)
            {
                return false;
            }

            var probe = new FileEntryBase(account.ID) { FullName = fullName };
            return Mediator.Send(new IsAddedToFavoritesRequest { Item = probe }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Re-points the favourite standing for a moved or renamed entry at its new path.
        /// </summary>
        public void UpdateFavoritePath(FileEntryBase item)
        {
            if (item == null)
            {
                return;
            }

            Mediator.Send(new UpdateFavoritePathRequest { Item = item }).GetAwaiter().GetResult();
        }
    }
}
