using MediatR;
using DalmeLio.Core.Models;

namespace DalmeLio.Requests.Requests.Favorites
{
    /// <summary>
    /// Re-points the favourite that stands for this entry (same account and storage id) at the
    /// entry's current name and path, after a move or rename.
    /// </summary>
    public class UpdateFavoritePathRequest : IRequest
    {
        public FileEntryBase Item { get; set; }
    }
}
