using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Transfers.Encryption.Crypto;
using DalmeLio.Transfers.Enums;
using Serilog;

namespace DalmeLio.Transfers.Transfers
{
    public partial class Transfer
    {
        /// <summary>
        /// Source folder path to the transfer's items for its content, from the listing made while
        /// preparing.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<TransferFile>> _listings = new ConcurrentDictionary<string, List<TransferFile>>(StringComparer.Ordinal);
        /// <summary>
        /// Destination listings, fetched once per collection to find existing names.
        /// </summary>
        private readonly ConcurrentDictionary<TransferCollection, Task<List<FileEntryBase>>> _destinationListings = new ConcurrentDictionary<TransferCollection, Task<List<FileEntryBase>>>();
        /// <summary>
        /// Folders this transfer created: they start empty, so nothing in them needs a lookup.
        /// </summary>
        private readonly ConcurrentDictionary<FileEntryBase, byte> _createdFolders = new ConcurrentDictionary<FileEntryBase, byte>();
        /// <summary>
        /// The name each file is to get at the destination.
        /// </summary>
        private readonly ConcurrentDictionary<TransferFile, string> _targetNames = new ConcurrentDictionary<TransferFile, string>();
        /// <summary>
        /// Source folders of a move whose content was sent item by item; they are removed at the
        /// end when nothing in them stayed behind.
        /// </summary>
        private readonly ConcurrentQueue<TransferFile> _movedFolders = new ConcurrentQueue<TransferFile>();
        /// <summary>
        /// Source paths of a move that stayed at the source (skipped or failed).
        /// </summary>
        private readonly ConcurrentBag<string> _keptSourcePaths = new ConcurrentBag<string>();

        private bool _decryptorLoaded;

        private async Task RunAsync(CancellationToken token)
        {
            TransferException = null;
            NotEnoughSpace = false;
            _destinationListings.Clear();
            // Folders made by an earlier run may hold parts of files it did not finish, so their
            // content is looked up again.
            _createdFolders.Clear();
            try
            {
                RequireAccount(SourceAccount, "source");
                RequireAccount(DestinationAccount, "destination");

                SetState(TransferState.Preparing);
                if (!IsInitialized)
                {
                    await DiscoverAsync(token).ConfigureAwait(false);
                    IsInitialized = true;
                    RaiseItemsDiscovered();
                }
                token.ThrowIfCancellationRequested();

                await EnsureEnoughSpaceAsync(token).ConfigureAwait(false);
                token.ThrowIfCancellationRequested();

                if (_compressor != null)
                {
                    await _compressor.Run(token).ConfigureAwait(false);
                }
                else
                {
                    if (_decryptor != null && !_decryptorLoaded)
                    {
                        SetState(TransferState.Decrypting);
                        await _decryptor.Decrypt().ConfigureAwait(false);
                        _decryptorLoaded = true;
                    }

                    token.ThrowIfCancellationRequested();
                    SetState(TransferState.Transferring);
                    // Items that Retry set back to pending after their collection was passed go in
                    // another pass (each pass ends every item completed or failed).
                    do
                    {
                        await ProcessCollectionsAsync(token).ConfigureAwait(false);
                    }
                    while (Content.Collections.Any(c => c.DestinationFolder != null && c.IsUnfinished()));

                    if (Type == TransferType.Move)
                        await RemoveMovedFoldersAsync(token).ConfigureAwait(false);
                }

                token.ThrowIfCancellationRequested();
                SetState(TransferState.Completed);
            }
            catch (TransferAbortedException)
            {
                // The free-space question was answered with Cancel.
                SetState(TransferState.Cancelling);
                SetState(TransferState.Cancelled);
            }
            catch (Exception) when (token.IsCancellationRequested)
            {
                SetState(TransferState.Cancelling);
                SetState(TransferState.Cancelled);
            }
            catch (Exception ex)
            {
                TransferException = ex;
                Log.Error(ex, "Transfer {Transfer} failed", this);
                SetState(TransferState.Failed);
                throw;
            }
            finally
            {
                foreach (var item in _activeItems.Keys.ToList())
                    SetItemState(item, ItemTransferState.Pending);
                RaiseProgress(true);
            }
        }

        #region Preparing

        /// <summary>
        /// Lists the source folders, breadth first, so that counts and sizes are known before the
        /// first byte moves. Folders the provider copies or moves whole are not listed.
        /// </summary>
        private async Task DiscoverAsync(CancellationToken token)
        {
            if (UsesServerSideFolderOperation())
                return;

            var connection = ConnectionManagerProvider.GetConnectionManager(SourceAccount);
            var queue = new Queue<TransferFile>(_rootItems.Where(i => i.IsDirectory));
            var lastReport = DateTime.UtcNow;
            while (queue.Count > 0)
            {
                token.ThrowIfCancellationRequested();
                var folder = queue.Dequeue();
                if (_listings.ContainsKey(folder.FullName))
                    continue;

                var content = await connection.GetFolderContent(SourceEntryOf(folder)).ConfigureAwait(false) ?? new List<FileEntryBase>();
                var items = content.Where(e => e != null).Select(Register).ToList();
                _listings[folder.FullName] = items;
                foreach (var child in items.Where(i => i.IsDirectory))
                    queue.Enqueue(child);

                if (DateTime.UtcNow - lastReport > TimeSpan.FromMilliseconds(500))
                {
                    lastReport = DateTime.UtcNow;
                    RaiseItemsDiscovered();
                }
            }
        }

        /// <summary>
        /// Asks the resolver while the destination lacks space; Retry checks again, Cancel ends
        /// the run (NotEnoughSpace), anything else goes on.
        /// </summary>
        private async Task EnsureEnoughSpaceAsync(CancellationToken token)
        {
            var checker = new FreeSpaceChecker(this);
            while (true)
            {
                _resolver.LastSpaceAnswer = null;
                try
                {
                    await checker.EnsureEnoughSpace().ConfigureAwait(false);
                }
                catch (TransferAbortedException)
                {
                    NotEnoughSpace = true;
                    throw;
                }
                token.ThrowIfCancellationRequested();
                if (_resolver.LastSpaceAnswer != NotEnoughSpaceAction.Retry)
                    return;
            }
        }

        /// <summary>
        /// Wraps a folder's content for TransferContent.AddCollection: the items made while
        /// preparing when the folder was listed then, new items otherwise.
        /// </summary>
        internal List<TransferFile> WrapFolderContent(string path, List<FileEntryBase> files)
        {
            if (path != null && _listings.TryGetValue(path, out var listed))
                return listed;
            var items = files.Where(f => f != null).Select(Register).ToList();
            if (path != null)
                _listings[path] = items;
            RaiseItemsDiscovered();
            return items;
        }

        #endregion

        #region Processing

        private async Task ProcessCollectionsAsync(CancellationToken token)
        {
            var fileProcessor = new FileProcessor(this) { CancelToken = token };
            var folderProcessor = new FolderProcessor(this);
            var parallel = Math.Max(1, Math.Min(16, TransferSettings?.ParallelFilesPerTransfer ?? 3));

            // Collections added while this loop runs (folders being processed) are picked up by
            // the index, after everything added before them.
            for (var index = 0; index < Content.CollectionCount; index++)
            {
                token.ThrowIfCancellationRequested();
                var collection = Content.CollectionAt(index);
                if (collection.DestinationFolder == null || !collection.IsUnfinished())
                    continue;

                var pending = collection.GetPendingItems().ToList();
                using (var slots = new SemaphoreSlim(parallel))
                {
                    var tasks = pending.Select(async item =>
                    {
                        await slots.WaitAsync(token).ConfigureAwait(false);
                        try
                        {
                            await ProcessItemAsync(collection, item, fileProcessor, folderProcessor, token).ConfigureAwait(false);
                        }
                        finally
                        {
                            slots.Release();
                        }
                    }).ToList();
                    await Task.WhenAll(tasks).ConfigureAwait(false);
                }
            }
        }

        private async Task ProcessItemAsync(TransferCollection collection, TransferFile item, FileProcessor fileProcessor,
            FolderProcessor folderProcessor, CancellationToken token)
        {
            await WaitIfPausedAsync(token).ConfigureAwait(false);
            token.ThrowIfCancellationRequested();

            SetItemState(item, ItemTransferState.Active);
            try
            {
                var result = item.IsDirectory
                    ? await ProcessFolderAsync(collection, item, folderProcessor, token).ConfigureAwait(false)
                    : await ProcessFileAsync(collection, item, fileProcessor, token).ConfigureAwait(false);
                if (result != null)
                    _results[item] = result;
                item.ErrorDetails = null;
                SetItemState(item, ItemTransferState.Completed);
            }
            catch (FolderSkippedException)
            {
                item.Skipped = true;
                item.TransferredBytes = 0;
                Interlocked.Increment(ref _skippedCount);
                if (!item.IsDirectory)
                    Interlocked.Add(ref _completedBytes, Math.Max(0, item.Size));
                KeepAtSource(item);
                SetItemState(item, ItemTransferState.Completed);
            }
            catch (TransferAbortedException)
            {
                item.TransferredBytes = 0;
                SetItemState(item, ItemTransferState.Pending);
                throw;
            }
            catch (Exception) when (token.IsCancellationRequested)
            {
                // Left pending, so that a later Start sends it again.
                item.TransferredBytes = 0;
                SetItemState(item, ItemTransferState.Pending);
                throw new OperationCanceledException(token);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Transfer of {Item} failed", item.FullName);
                item.ErrorDetails = ex.Message;
                item.TransferredBytes = 0;
                KeepAtSource(item);
                SetItemState(item, ItemTransferState.Failed);
            }
            finally
            {
                RaiseProgress(true);
            }
        }

        private async Task<FileEntryBase> ProcessFileAsync(TransferCollection collection, TransferFile item, FileProcessor fileProcessor, CancellationToken token)
        {
            // The read address is taken before any rename, since the processors rename the item
            // to steer the name at the destination.
            if (string.IsNullOrEmpty(item.DownloadUrl))
                item.DownloadUrl = await TransferApiProvider.GetTransferApi(SourceAccount).GetDownloadUri(item).ConfigureAwait(false);

            // An earlier attempt may have renamed the item for a replacement; it starts over
            // from the name it is to get.
            item.File.Name = PrepareName(item, collection == Content.Root);
            item.File.FullName = SourceEntryOf(item).FullName;
            item.ExistingFileToDelete = null;

            var existing = await FindExistingAsync(collection, item.Name, false).ConfigureAwait(false);
            if (existing != null)
            {
                // Throws FolderSkippedException when the existing file is to stay.
                await fileProcessor.ResolveItemExists(item, existing).ConfigureAwait(false);
            }

            var result = await WithRetries(() => fileProcessor.Process(item, collection.DestinationFolder), item, token).ConfigureAwait(false);

            if (Type == TransferType.Move && !FileMovedOnServer())
                await RemoveSourceAsync(item).ConfigureAwait(false);

            item.TransferredBytes = 0;
            Interlocked.Add(ref _completedBytes, Math.Max(0, item.Size));
            Interlocked.Increment(ref _uploadedFilesCount);
            return result;
        }

        private async Task<FileEntryBase> ProcessFolderAsync(TransferCollection collection, TransferFile item, FolderProcessor folderProcessor, CancellationToken token)
        {
            var existing = await FindExistingAsync(collection, item.Name, true).ConfigureAwait(false);
            FileEntryBase result;
            bool createdHere;
            if (existing != null)
            {
                // The existing folder is reused; with server-side folder operations the processor
                // queues the folder's content itself.
                result = await folderProcessor.ResolveItemExists(item, existing).ConfigureAwait(false);
                createdHere = false;
            }
            else
            {
                result = await folderProcessor.Process(item, collection.DestinationFolder).ConfigureAwait(false);
                createdHere = true;
                if (UsesServerSideFolderOperation())
                {
                    // Copied or moved on the server with everything in it.
                    return result;
                }
            }

            if (result == null)
                throw new IOException($"The folder {item.Name} could not be created at the destination.");

            token.ThrowIfCancellationRequested();
            var content = Content.GetCollection(item.FullName);
            if (content == null)
            {
                List<FileEntryBase> listing = null;
                if (!_listings.ContainsKey(item.FullName))
                {
                    listing = await ConnectionManagerProvider.GetConnectionManager(SourceAccount)
                        .GetFolderContent(SourceEntryOf(item)).ConfigureAwait(false);
                }
                content = await Content.AddCollection(item.FullName, listing).ConfigureAwait(false);
            }

            if (createdHere)
                _createdFolders[result] = 0;
            content.SetDestinationFolder(result);

            if (Type == TransferType.Move)
                _movedFolders.Enqueue(item);
            return result;
        }

        /// <summary>
        /// The name the item is to get at the destination: encrypted items get their container
        /// name, decrypted ones lose it. Worked out once per item.
        /// </summary>
        private string PrepareName(TransferFile item, bool isRoot)
        {
            return _targetNames.GetOrAdd(item, _ =>
            {
                if (_encryptor != null)
                {
                    _encryptor.Prepare(item, isRoot && _rootItems.Count == 1);
                }
                else if (_decryptor != null && _decryptor.GetPlan(item.File) != null && DalmelioEncryptionContainer.IsEncrypted(item.Name))
                {
                    item.File.Name = DalmelioEncryptionContainer.GetDecryptedName(item.Name);
                }
                return item.Name;
            });
        }

        /// <summary>
        /// The entry of the same kind and name in the collection's destination folder, if any.
        /// </summary>
        private async Task<FileEntryBase> FindExistingAsync(TransferCollection collection, string name, bool isDirectory)
        {
            var folder = collection.DestinationFolder;
            if (folder == null || _createdFolders.ContainsKey(folder))
                return null;

            var listingTask = _destinationListings.GetOrAdd(collection, _ =>
                ConnectionManagerProvider.GetConnectionManager(DestinationAccount).GetFolderContent(folder));
            List<FileEntryBase> listing;
            try
            {
                listing = await listingTask.ConfigureAwait(false);
            }
            catch (Exception)
            {
                // A failed listing is fetched again by the next item.
                _destinationListings.TryRemove(collection, out _);
                throw;
            }

            return listing?.FirstOrDefault(e => e != null && e.IsDirectory == isDirectory && string.Equals(e.Name, name, StringComparison.Ordinal));
        }

        /// <summary>
        /// Runs a file operation again after a transient failure, as often as the transfer
        /// settings say (3 by default), waiting 1, 2, 4... seconds, or 3 seconds each with the
        /// fixed timeout mode.
        /// </summary>
        private async Task<T> WithRetries<T>(Func<Task<T>> operation, TransferFile item, CancellationToken token)
        {
            var settings = TransferSettings;
            var retries = Math.Max(0, settings?.TransferRetryAttempts ?? 3);
            var fixedDelay = settings != null && settings.FailedTransferTimeoutMode == FailedTransferTimeoutMode.Fixed;
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    return await operation().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    if (attempt >= retries || token.IsCancellationRequested || ex is FolderSkippedException || ex is TransferAbortedException
                        || !await IsRetryable(ex).ConfigureAwait(false))
                        throw;

                    var delay = fixedDelay ? TimeSpan.FromSeconds(3) : TimeSpan.FromSeconds(Math.Min(30, Math.Pow(2, attempt)));
                    Log.Information(ex, "Transfer of {Item} failed, retry {Attempt} of {Retries} in {Delay}", item.FullName, attempt + 1, retries, delay);
                    item.TransferredBytes = 0;
                    await Task.Delay(delay, token).ConfigureAwait(false);
                    await WaitIfPausedAsync(token).ConfigureAwait(false);
                }
            }
        }

        private static async Task<bool> IsRetryable(Exception ex)
        {
            if (ex is FileNotFoundException || ex is DirectoryNotFoundException || ex is UnauthorizedAccessException
                || ex is EndOfStreamException || ex is InvalidDataException || ex is NotSupportedException)
                return false;
            if (ex is IOException)
                return true;
            return await RetryPolicy.IsTransientException(ex).ConfigureAwait(false);
        }

        #endregion

        #region Move

        private async Task RemoveSourceAsync(TransferFile item)
        {
            try
            {
                await ConnectionManagerProvider.GetConnectionManager(SourceAccount).Remove(SourceEntryOf(item)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The copy arrived; only the source stayed, which the item reports.
                Log.Warning(ex, "Moved file {Item} could not be removed at the source", item.FullName);
                throw new IOException($"{item.Name} was copied but could not be removed at the source: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Removes the source folders of a move, deepest first, except those with something left
        /// in them.
        /// </summary>
        private async Task RemoveMovedFoldersAsync(CancellationToken token)
        {
            var folders = new List<TransferFile>();
            while (_movedFolders.TryDequeue(out var folder))
                folders.Add(folder);
            if (folders.Count == 0)
                return;

            var kept = _keptSourcePaths.ToList();
            var connection = ConnectionManagerProvider.GetConnectionManager(SourceAccount);
            foreach (var folder in folders.AsEnumerable().Reverse())
            {
                token.ThrowIfCancellationRequested();
                var source = SourceEntryOf(folder);
                var prefix = source.FullName.TrimEnd('/') + "/";
                if (kept.Any(path => path == source.FullName || path.StartsWith(prefix, StringComparison.Ordinal)))
                    continue;
                try
                {
                    await connection.Remove(source).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Moved folder {Folder} could not be removed at the source", source.FullName);
                    folder.ErrorDetails = ex.Message;
                    SetItemState(folder, ItemTransferState.Failed);
                    _keptSourcePaths.Add(source.FullName);
                    kept.Add(source.FullName);
                }
            }
        }

        private void KeepAtSource(TransferFile item)
        {
            if (Type == TransferType.Move)
                _keptSourcePaths.Add(SourceEntryOf(item).FullName ?? string.Empty);
        }

        #endregion

        #region Server-side operations

        /// <summary>
        /// Same test as FileProcessor's move branch.
        /// </summary>
        private bool FileMovedOnServer()
        {
            try
            {
                return IsWithinStorage && Type == TransferType.Move &&
                       (ApiProvider.GetApi(DestinationAccount).MoveSupport & MoveMethodOptions.Default) == MoveMethodOptions.Default;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same test as FolderProcessor's: folders are copied or moved whole on the server.
        /// </summary>
        private bool UsesServerSideFolderOperation()
        {
            try
            {
                if (!IsWithinStorage)
                    return false;
                var api = ApiProvider.GetApi(DestinationAccount);
                return (Type == TransferType.Copy && api.CopySupport.HasFlag(BulkSupport.EfficientCopyAvailable))
                       || (Type == TransferType.Move && api.MoveSupport.HasFlag(BulkSupport.EfficientMoveAvailable));
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }
}
