/*
 * Forwards favorites operations on file entries to MediatR handlers, one request per method,
 * returning the mediator task directly. Adding, removing and checking membership all pass the same
 * FileEntryBase, so how two entries count as the same favorite is settled by the handlers.
 */
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Core.Services.Cache;
using DalmeLio.Models;
using DalmeLio.Requests.Requests.Favorites;
using MediatR;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalmeLio.Requests.Services.Implementation
{
    public partial class FavoritesRequestsService : RequestServiceBase, IFavoritesService
    {
        /// <summary>
        /// Only the mediator is taken; nothing else is stored.
        /// </summary>
        public FavoritesRequestsService(IMediator mediator) : base(mediator)
        {

        }

        public Task<List<FileEntryBase>> GetAll()
        {
            return Mediator.Send(new GetAllFavoritesRequest());
        }

        public Task AddToFavorites(FileEntryBase item)
        {
            return Mediator.Send(new AddToFavoritesRequest { Item = item });
        }

        public Task RemoveFromFavorites(FileEntryBase item)
        {
            return Mediator.Send(new RemoveFromFavoritesRequest { Item = item });
        }

        /// <summary>
        /// The result comes from the handler, which gets the entry as passed.
        /// </summary>
        public Task<bool> IsAddedToFavorites(FileEntryBase item)
        {
            return Mediator.Send(new IsAddedToFavoritesRequest { Item = item });
        }
    }
}
