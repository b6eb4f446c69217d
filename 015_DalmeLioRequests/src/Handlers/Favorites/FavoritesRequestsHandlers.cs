using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services.Storage;
using DalmeLio.Models.RecentFiles;
using DalmeLio.Requests.Notifications.Files;
using DalmeLio.Requests.Requests.Favorites;
using MediatR;
using Serilog;

namespace DalmeLio.Requests.Handlers.Favorites
{
    /// <summary>
    /// Keeps the favourites in the "user" database. A favourite is keyed by its entry's GlobalId
    /// (account and path), so the same file cannot be added twice and "is it a favourite" is one
    /// lookup by id.
    /// </summary>
    [Obfuscation(Exclude = true, Feature = "renaming")]
    public class FavoritesRequestsHandlers :
        BaseRequestHandler,
        IRequestHandler<GetAllFavoritesRequest, List<FileEntryBase>>,
        IRequestHandler<AddToFavoritesRequest>,
        IRequestHandler<RemoveFromFavoritesRequest>,
        IRequestHandler<IsAddedToFavoritesRequest, bool>,
        IRequestHandler<UpdateFavoritePathRequest>,
        INotificationHandler<FileRenamedNotification>
    {
        private static readonly object Sync = new object();

        private readonly IStorageService _storageService;

        public FavoritesRequestsHandlers(IStorageService storageService, ILogger logger) : base(logger)
        {
            _storageService = storageService;
        }

        private IDatabaseCollection<FavoriteItem> Favorites => _storageService.GetUserCollection<FavoriteItem>();

        /// <summary>
        /// Oldest first, each entry flagged as a favourite.
        /// </summary>
        public Task<List<FileEntryBase>> Handle(GetAllFavoritesRequest request, CancellationToken cancellationToken)
        {
            var items = Favorites.FindAll()
                .Where(c => c?.Item != null)
                .OrderBy(c => c.Added)
                .Select(c =>
                {
                    c.Item.IsFavorited = true;
                    return c.Item;
                })
                .ToList();
            return Task.FromResult(items);
        }

        public Task<Unit> Handle(AddToFavoritesRequest request, CancellationToken cancellationToken)
        {
            var item = request.Item ?? throw new ArgumentNullException(nameof(request.Item));
            lock (Sync)
            {
                var collection = Favorites;
                var id = item.GlobalId;
                if (collection.FindById(id) == null)
                {
                    item.IsFavorited = true;
                    collection.Insert(new FavoriteItem { Id = id, Added = DateTime.Now, Item = item });
                }
            }

            item.IsFavorited = true;
            return Task.FromResult(Unit.Value);
        }

        /// <summary>
        /// Removes the favourite under the entry's current GlobalId and, when the entry has a
        /// storage id, any favourite of the same account standing for that storage id (its path may
        /// have changed since it was added).
        /// </summary>
        public Task<Unit> Handle(RemoveFromFavoritesRequest request, CancellationToken cancellationToken)
        {
            var item = request.Item ?? throw new ArgumentNullException(nameof(request.Item));
            lock (Sync)
            {
                var collection = Favorites;
                collection.Delete(item.GlobalId);
                foreach (var favorite in FindSameEntry(collection, item))
                {
                    collection.Delete(favorite.Id);
                }
            }

            item.IsFavorited = false;
            return Task.FromResult(Unit.Value);
        }

        public Task<bool> Handle(IsAddedToFavoritesRequest request, CancellationToken cancellationToken)
        {
            var item = request.Item;
            return Task.FromResult(item != null && Favorites.FindById(item.GlobalId) != null);
        }

        /// <summary>
        /// A moved or renamed entry keeps its storage id, so the favourite is found by account and
        /// storage id and stored again under the entry's new path. Entries without a storage id
        /// cannot be traced and are left alone.
        /// </summary>
        public Task<Unit> Handle(UpdateFavoritePathRequest request, CancellationToken cancellationToken)
        {
            var item = request.Item;
            if (item == null)
            {
                return Task.FromResult(Unit.Value);
            }

            lock (Sync)
            {
                var collection = Favorites;
                foreach (var favorite in FindSameEntry(collection, item))
                {
                    Rekey(collection, favorite, item);
                }
            }

            return Task.FromResult(Unit.Value);
        }

        /// <summary>
        /// A renamed entry gets a new GlobalId; its favourite, stored under the old one, follows it.
        /// </summary>
        public Task Handle(FileRenamedNotification notification, CancellationToken cancellationToken)
        {
            if (notification.File == null || string.IsNullOrEmpty(notification.OldGlobalId))
            {
                return Task.CompletedTask;
            }

            lock (Sync)
            {
                var collection = Favorites;
                var favorite = collection.FindById(notification.OldGlobalId);
                if (favorite != null)
                {
                    Rekey(collection, favorite, notification.File);
                }
            }

            return Task.CompletedTask;
        }

        private static void Rekey(IDatabaseCollection<FavoriteItem> collection, FavoriteItem favorite, FileEntryBase item)
        {
            var newId = item.GlobalId;
            item.IsFavorited = true;
            if (favorite.Id == newId)
            {
                favorite.Item = item;
                collection.Update(favorite);
                return;
            }

            collection.Delete(favorite.Id);
            if (collection.FindById(newId) == null)
            {
                collection.Insert(new FavoriteItem { Id = newId, Added = favorite.Added, Item = item });
            }
        }

        private static List<FavoriteItem> FindSameEntry(IDatabaseCollection<FavoriteItem> collection, FileEntryBase item)
        {
            if (string.IsNullOrEmpty(item.ID))
            {
                return new List<FavoriteItem>();
            }

            return collection.FindAll()
                .Where(c => c?.Item != null && c.Item.AccountId == item.AccountId && c.Item.ID == item.ID)
                .ToList();
        }
    }
}
