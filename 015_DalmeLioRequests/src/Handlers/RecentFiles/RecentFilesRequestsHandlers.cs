using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Core.Services.Storage;
using DalmeLio.Models.RecentFiles;
using DalmeLio.Requests.Notifications.Files;
using DalmeLio.Requests.Notifications.RecentFiles;
using DalmeLio.Requests.Requests.RecentFiles;
using MediatR;
using Serilog;

namespace DalmeLio.Requests.Handlers.RecentFiles
{
    /// <summary>
    /// Keeps the recently opened files in the "user" database. A file opened by an app is added
    /// (or moved to the top when it is already listed); a file saved back or renamed keeps its
    /// entry. An entry is keyed by its file's GlobalId (account and path); the list holds at most
    /// <see cref="MaxItems"/> entries, the oldest go first. Every change is pushed to listeners.
    /// </summary>
    [Obfuscation(Exclude = true, Feature = "renaming")]
    public class RecentFilesRequestsHandlers :
        BaseRequestHandler,
        IRequestHandler<GetAllRecentFilesRequest, List<RecentFileItem>>,
        IRequestHandler<RemoveRecentFileRequest>,
        IRequestHandler<RemoveAllRecentFilesRequest>,
        INotificationHandler<FileOpenedNotification>,
        INotificationHandler<FileUpdatedNotification>,
        INotificationHandler<FileRenamedNotification>
    {
        /// <summary>
        /// How many recent files are kept.
        /// </summary>
        public const int MaxItems = 100;

        private static readonly object Sync = new object();

        private readonly IStorageService _storageService;
        private readonly ITriggerService _triggerService;

        public RecentFilesRequestsHandlers(IStorageService storageService, ITriggerService triggerService, ILogger logger) : base(logger)
        {
            _storageService = storageService;
            _triggerService = triggerService;
        }

        private IDatabaseCollection<RecentFileItem> RecentFiles => _storageService.GetUserCollection<RecentFileItem>();

        /// <summary>
        /// Most recently opened first.
        /// </summary>
        public Task<List<RecentFileItem>> Handle(GetAllRecentFilesRequest request, CancellationToken cancellationToken)
        {
            return Task.FromResult(Newest(RecentFiles.FindAll()).ToList());
        }

        public async Task<Unit> Handle(RemoveRecentFileRequest request, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(request.Id))
            {
                return Unit.Value;
            }

            RecentFileItem removed;
            lock (Sync)
            {
                var collection = RecentFiles;
                removed = collection.FindById(request.Id);
                if (!collection.Delete(request.Id))
                {
                    return Unit.Value;
                }
            }

            await _triggerService.Push(Removed(request.Id, removed));
            return Unit.Value;
        }

        public async Task<Unit> Handle(RemoveAllRecentFilesRequest request, CancellationToken cancellationToken)
        {
            lock (Sync)
            {
                _storageService.GetUserDatabase().DropCollection<RecentFileItem>();
            }

            await _triggerService.Push(new RecentFilesRemoved());
            return Unit.Value;
        }

        /// <summary>
        /// Folders are not listed. A file already listed keeps its entry, which gets the new open
        /// time, folder and app; a missing folder or app keeps the old one.
        /// </summary>
        public async Task Handle(FileOpenedNotification notification, CancellationToken cancellationToken)
        {
            var file = notification.File;
            if (file == null || file.IsDirectory)
            {
                return;
            }

            var pushes = new List<object>();
            lock (Sync)
            {
                var collection = RecentFiles;
                var id = file.GlobalId;
                var existing = collection.FindById(id);
                var item = new RecentFileItem
                {
                    Id = id,
                    Added = DateTime.Now,
                    File = file,
                    ParentFolder = notification.SourceFolder ?? existing?.ParentFolder,
                    App = notification.AppInfo ?? existing?.App
                };

                if (existing != null)
                {
                    collection.Update(item);
                    pushes.Add(new RecentFileUpdated { Item = item });
                }
                else
                {
                    collection.Insert(item);
                    pushes.Add(new RecentFileAdded { Item = item });
                }

                pushes.AddRange(Trim(collection));
            }

            await PushAll(pushes);
        }

        /// <summary>
        /// An app saved a file back: its entry now stands for the saved file.
        /// </summary>
        public Task Handle(FileUpdatedNotification notification, CancellationToken cancellationToken)
        {
            if (notification.OldFile == null || notification.NewFile == null)
            {
                return Task.CompletedTask;
            }

            return Replace(notification.OldFile.GlobalId, notification.NewFile, notification.SourceFolder);
        }

        /// <summary>
        /// A renamed file keeps its entry under its new name.
        /// </summary>
        public Task Handle(FileRenamedNotification notification, CancellationToken cancellationToken)
        {
            if (notification.File == null || string.IsNullOrEmpty(notification.OldGlobalId))
            {
                return Task.CompletedTask;
            }

            return Replace(notification.OldGlobalId, notification.File, null);
        }

        /// <summary>
        /// Points the entry stored under oldId at file, keeping its open time and app. When the
        /// file's GlobalId changed, the entry is stored again under the new id (replacing any entry
        /// already there), which listeners see as a removal and an addition.
        /// </summary>
        private async Task Replace(string oldId, FileEntryBase file, FileEntryBase folder)
        {
            var pushes = new List<object>();
            lock (Sync)
            {
                var collection = RecentFiles;
                var existing = collection.FindById(oldId);
                if (existing == null)
                {
                    return;
                }

                var newId = file.GlobalId;
                var item = new RecentFileItem
                {
                    Id = newId,
                    Added = existing.Added,
                    File = file,
                    ParentFolder = folder ?? existing.ParentFolder,
                    App = existing.App
                };

                if (newId == oldId)
                {
                    collection.Update(item);
                    pushes.Add(new RecentFileUpdated { Item = item });
                }
                else
                {
                    collection.Delete(oldId);
                    pushes.Add(Removed(oldId, existing));

                    var displaced = collection.FindById(newId);
                    if (displaced != null)
                    {
                        collection.Delete(newId);
                        pushes.Add(Removed(newId, displaced));
                    }

                    collection.Insert(item);
                    pushes.Add(new RecentFileAdded { Item = item });
                }
            }

            await PushAll(pushes);
        }

        private static List<object> Trim(IDatabaseCollection<RecentFileItem> collection)
        {
            var pushes = new List<object>();
            foreach (var old in Newest(collection.FindAll()).Skip(MaxItems).ToList())
            {
                if (collection.Delete(old.Id))
                {
                    pushes.Add(Removed(old.Id, old));
                }
            }

            return pushes;
        }

        private static RecentFileRemoved Removed(string id, RecentFileItem item)
        {
            return new RecentFileRemoved { Id = id, Path = item?.File?.FullName, Item = item };
        }

        private static IEnumerable<RecentFileItem> Newest(IEnumerable<RecentFileItem> items)
        {
            return items.Where(c => c != null).OrderByDescending(c => c.Added);
        }

        /// <summary>
        /// Pushes after the store is updated and the lock released, in the order the changes
        /// happened.
        /// </summary>
        private async Task PushAll(List<object> pushes)
        {
            foreach (var push in pushes)
            {
                switch (push)
                {
                    case RecentFileAdded added:
                        await _triggerService.Push(added);
                        break;
                    case RecentFileUpdated updated:
                        await _triggerService.Push(updated);
                        break;
                    case RecentFileRemoved removed:
                        await _triggerService.Push(removed);
                        break;
                }
            }
        }
    }
}
