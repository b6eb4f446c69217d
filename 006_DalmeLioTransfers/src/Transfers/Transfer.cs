using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Compression;
using DalmeLio.Core.Models.Encryption;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Transfers.Encryption;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.EventArgs;
using Serilog;

namespace DalmeLio.Transfers.Transfers
{
    /// <summary>
    /// Copies or moves files and folders of one storage account into a folder of another (or the
    /// same) account. Folders are recreated at the destination and their content follows them;
    /// files are streamed from the source account's TransferApi to the destination account's, or
    /// copied on the server when both are the same account and the provider can. Existing names,
    /// failed folder creation and a lack of free space are put to the Resolver.
    /// <para>
    /// Start runs the transfer and completes when it ends: Completed (single items may have
    /// failed, see FailedFilesCount), Cancelled (Stop, or Cancel on the free-space question) or
    /// Failed (TransferException; Start then rethrows it). A stopped or completed transfer can be
    /// started again: it goes on with the items that are not done, e.g. after ResetFailedItems.
    /// Encryption, decryption and compression into one archive are switched on before Start.
    /// </para>
    /// </summary>
    public partial class Transfer
    {
        private readonly object _sync = new object();
        private readonly List<FileEntryBase> _originalItems;
        private readonly List<TransferFile> _rootItems;
        private readonly List<FileEntryBase> _items = new List<FileEntryBase>();
        private readonly List<TransferFile> _allFiles = new List<TransferFile>();
        /// <summary>
        /// Untouched copies of the source entries: the processors rename the transfer's own
        /// copies, and removing a moved source needs the original name and path.
        /// </summary>
        private readonly Dictionary<TransferFile, FileEntryBase> _sourceEntries = new Dictionary<TransferFile, FileEntryBase>();
        private readonly ConcurrentDictionary<TransferFile, FileEntryBase> _results = new ConcurrentDictionary<TransferFile, FileEntryBase>();
        private readonly ConcurrentDictionary<TransferFile, byte> _activeItems = new ConcurrentDictionary<TransferFile, byte>();
        private readonly ResolverRelay _resolver;
        private readonly PauseGate _pauseGate = new PauseGate();

        private TransferState _state = TransferState.NotStarted;
        private CancellationTokenSource _cts;
        private Task _runTask;
        private AccountBase _sourceAccount;
        private AccountBase _destinationAccount;
        private ISettingsService _settingsService;
        private TransferEncryptor _encryptor;
        private TransferDecryptor _decryptor;
        private Compressor _compressor;

        private long _totalSize;
        private long _completedBytes;
        private int _filesCount;
        private int _foldersCount;
        private int _uploadedFilesCount;
        private int _skippedCount;
        private long _lastProgressTicks;

        public Transfer(List<FileEntryBase> fromFiles, FileEntryBase directory, TransferType type = TransferType.Copy)
        {
            if (fromFiles == null)
                throw new ArgumentNullException(nameof(fromFiles));
            _originalItems = fromFiles.Where(f => f != null).ToList();
            if (_originalItems.Count == 0)
                throw new ArgumentException("A transfer needs at least one item.", nameof(fromFiles));

            DestinationFolder = directory ?? throw new ArgumentNullException(nameof(directory));
            Type = type;
            Id = Guid.NewGuid().ToString("N");
            CreatedTime = DateTime.Now;
            _resolver = new ResolverRelay(this);

            _rootItems = _originalItems.Select(Register).ToList();
            Content = new TransferContent(this, _originalItems, _rootItems, directory);
        }

        #region Events

        public event EventHandler<TransferStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Raised as bytes move (at most about four times a second), when an item ends and when
        /// the state changes.
        /// </summary>
        public event EventHandler<TransferProgressUpdatedEventArgs> ProgressUpdated;

        public event EventHandler<TransferItemStateChangedEventArgs> ItemStateChanged;

        /// <summary>
        /// Raised while the source folders are being listed and once the listing is complete.
        /// </summary>
        public event EventHandler<TransferItemsDiscoveredEventArgs> ItemsDiscovered;

        #endregion

        #region Description

        public string Id { get; }

        public DateTime CreatedTime { get; }

        public TransferType Type { get; }

        /// <summary>
        /// The entries the transfer was created with, as passed in.
        /// </summary>
        public List<FileEntryBase> OriginalItems => _originalItems.ToList();

        public FileEntryBase DestinationFolder { get; }

        public TransferContent Content { get; }

        /// <summary>
        /// The transfer's own copies of the files found so far (not the folders), the entries its
        /// TransferFiles wrap.
        /// </summary>
        public List<FileEntryBase> Items
        {
            get
            {
                lock (_sync)
                    return _items.ToList();
            }
        }

        /// <summary>
        /// Account of the first item.
        /// </summary>
        public AccountBase SourceAccount
        {
            get => _sourceAccount ?? (_sourceAccount = FindAccount(_originalItems[0].AccountId));
            set => _sourceAccount = value;
        }

        /// <summary>
        /// Account of the destination folder.
        /// </summary>
        public AccountBase DestinationAccount
        {
            get => _destinationAccount ?? (_destinationAccount = FindAccount(DestinationFolder.AccountId));
            set => _destinationAccount = value;
        }

        /// <summary>
        /// Source and destination are the same account and the bytes pass unchanged, so the
        /// provider's own copy and move can be used.
        /// </summary>
        public bool IsWithinStorage
        {
            get
            {
                var source = SourceAccount;
                var destination = DestinationAccount;
                return source != null && destination != null && source.ID == destination.ID
                       && _encryptor == null && _decryptor == null && _compressor == null;
            }
        }

        /// <summary>
        /// A move within one account whose provider moves files and whole folders itself; such a
        /// transfer is run with StartNatively, in one call per item and without conflict handling.
        /// </summary>
        public bool IsFullyNative
        {
            get
            {
                try
                {
                    if (Type != TransferType.Move || !IsWithinStorage)
                        return false;
                    var support = ApiProvider.GetApi(DestinationAccount).MoveSupport;
                    return (support & MoveMethodOptions.Default) == MoveMethodOptions.Default
                           && support.HasFlag(BulkSupport.EfficientMoveAvailable);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Used for the retry and parallelism settings; when not set, the shared container's
        /// service is used, and without one the defaults.
        /// </summary>
        public ISettingsService SettingsService
        {
            get
            {
                if (_settingsService == null)
                {
                    try
                    {
                        var container = ContainerService.GetContainer();
                        if (container != null && container.TryResolve<ISettingsService>(out var service))
                            _settingsService = service;
                    }
                    catch (Exception)
                    {
                    }
                }
                return _settingsService;
            }
            set => _settingsService = value;
        }

        #endregion

        #region State

        public TransferState State
        {
            get
            {
                lock (_sync)
                    return _state;
            }
        }

        /// <summary>
        /// Why the last run failed as a whole; null after a run that did not fail.
        /// </summary>
        public Exception TransferException { get; private set; }

        /// <summary>
        /// The last run ended because the destination lacked free space.
        /// </summary>
        public bool NotEnoughSpace { get; private set; }

        /// <summary>
        /// The source folders have been listed, so the counts and sizes are complete.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// A question is open before the user.
        /// </summary>
        public bool IsWaitingForUser => _resolver.IsWaitingForUser;

        /// <summary>
        /// Decides conflicts; DefaultResolver when none is set. Reading it gives the transfer's
        /// relay, which passes every question on to the resolver that was set.
        /// </summary>
        public ITransferConflictResolver Resolver
        {
            get => _resolver;
            set => _resolver.Inner = value is ResolverRelay relay ? relay.Inner : value;
        }

        public TransferEncryptor Encryptor => _encryptor;

        public TransferDecryptor Decryptor => _decryptor;

        public Compressor Compressor => _compressor;

        #endregion

        #region Counters

        /// <summary>
        /// Bytes of all files found so far.
        /// </summary>
        public long TotalSize => Interlocked.Read(ref _totalSize);

        /// <summary>
        /// Bytes done: the files that arrived or were left as they were, plus the running files'
        /// progress. With compression, the bytes of the archive sent so far.
        /// </summary>
        public long TransferredBytes
        {
            get
            {
                if (_compressor != null)
                    return _compressor.UploadedBytes;
                long active = 0;
                foreach (var item in _activeItems.Keys)
                    active += Math.Max(0, item.TransferredBytes);
                return Interlocked.Read(ref _completedBytes) + active;
            }
        }

        /// <summary>
        /// Number of files found so far (folders are not counted).
        /// </summary>
        public int FilesCount => Volatile.Read(ref _filesCount);

        public int FoldersCount => Volatile.Read(ref _foldersCount);

        /// <summary>
        /// Files that arrived at the destination.
        /// </summary>
        public int UploadedFilesCount => Volatile.Read(ref _uploadedFilesCount);

        /// <summary>
        /// Files and folders left out: existing files kept, folders skipped.
        /// </summary>
        public int SkippedFilesCount => Volatile.Read(ref _skippedCount);

        /// <summary>
        /// Files and folders that failed.
        /// </summary>
        public int FailedFilesCount
        {
            get
            {
                lock (_sync)
                    return _allFiles.Count(f => f.State == ItemTransferState.Failed);
            }
        }

        /// <summary>
        /// Progress in percent (0 to 100). With compression, the progress of the current phase.
        /// NaN while nothing can be measured yet.
        /// </summary>
        public float CurrentProgress
        {
            get
            {
                var state = State;
                if (_compressor != null)
                {
                    switch (state)
                    {
                        case TransferState.DownloadingForCompression:
                            return _compressor.DownloadProgress;
                        case TransferState.Compressing:
                            return _compressor.CompressionProgress;
                        case TransferState.Transferring:
                            return _compressor.UploadProgress;
                        case TransferState.Completed:
                            return 100f;
                    }
                }

                var total = TotalSize;
                if (total > 0)
                    return Math.Min(100f, TransferredBytes * 100f / total);

                var files = FilesCount;
                if (files > 0)
                {
                    int done;
                    lock (_sync)
                        done = _allFiles.Count(f => !f.IsDirectory && f.Done);
                    return Math.Min(100f, done * 100f / files);
                }

                return state == TransferState.Completed ? 100f : float.NaN;
            }
        }

        /// <summary>
        /// Items being processed right now.
        /// </summary>
        public IEnumerable<TransferFile> ActiveFiles => _activeItems.Keys.ToList();

        #endregion

        #region Results

        /// <summary>
        /// What the root items became at the destination; with compression, the archive.
        /// </summary>
        public List<FileEntryBase> GetResults()
        {
            if (_compressor != null)
                return _compressor.Result != null ? new List<FileEntryBase> { _compressor.Result } : new List<FileEntryBase>();
            return _rootItems.Select(r => _results.TryGetValue(r, out var result) ? result : null)
                             .Where(r => r != null)
                             .ToList();
        }

        /// <summary>
        /// What <paramref name="source"/>, one of the entries the transfer was created with (or
        /// any entry found below them), became at the destination; null when it did not arrive.
        /// </summary>
        public FileEntryBase GetResult(FileEntryBase source)
        {
            if (source == null)
                return null;
            if (_compressor != null)
                return _compressor.Result;

            var item = FindItem(source);
            return item != null && _results.TryGetValue(item, out var result) ? result : null;
        }

        /// <summary>
        /// Files and folders that failed, with their ErrorDetails.
        /// </summary>
        public IEnumerable<TransferFile> GetFailedItems()
        {
            lock (_sync)
                return _allFiles.Where(f => f.State == ItemTransferState.Failed).ToList();
        }

        /// <summary>
        /// Puts the failed items back to pending, so that the next Start sends them again.
        /// </summary>
        public void ResetFailedItems()
        {
            List<TransferFile> failed;
            lock (_sync)
                failed = _allFiles.Where(f => f.State == ItemTransferState.Failed).ToList();

            foreach (var item in failed)
            {
                item.ErrorDetails = null;
                item.TransferredBytes = 0;
                SetItemState(item, ItemTransferState.Pending);
            }
            if (TransferException != null && State != TransferState.Transferring)
                TransferException = null;
            RaiseProgress(true);
        }

        #endregion

        #region Options

        /// <summary>
        /// Sends every file as an encrypted container (.ftpiex); a single file gets
        /// <paramref name="fileName"/> when given.
        /// </summary>
        public void EnableEncryption(string fileName, EncryptionSettings settings)
        {
            EnsureNotRunning();
            _encryptor = new TransferEncryptor(this, fileName, settings);
            _decryptor = null;
        }

        /// <summary>
        /// Decrypts every container file with <paramref name="password"/> and gives it its name
        /// without the container extension; other files are copied as they are.
        /// </summary>
        public void RestorePassword(string password)
        {
            EnsureNotRunning();
            _decryptor = new TransferDecryptor(this) { Password = password };
            _encryptor = null;
            _decryptorLoaded = false;
        }

        /// <summary>
        /// Packs all items into one ZIP archive named <paramref name="zipName"/> and sends only
        /// the archive.
        /// </summary>
        public void EnableCompression(string zipName, CompressionSettings settings)
        {
            EnsureNotRunning();
            _compressor = new Compressor(this, zipName, settings ?? new CompressionSettings { CompressionLevel = 5 });
        }

        #endregion

        #region Control

        /// <summary>
        /// Runs the transfer, or joins the run in progress. Completes when the run ends; throws
        /// TransferException when the run failed as a whole.
        /// </summary>
        public Task Start()
        {
            lock (_sync)
            {
                if (_runTask != null && !_runTask.IsCompleted)
                    return _runTask;
                _cts?.Dispose();
                _cts = new CancellationTokenSource();
                var token = _cts.Token;
                _pauseGate.Open();
                _runTask = Task.Run(() => RunAsync(token));
                return _runTask;
            }
        }

        /// <summary>
        /// Asks the running transfer to stop; it passes Cancelling and ends Cancelled, leaving the
        /// unfinished items pending. A transfer that never started is marked Cancelled. Does
        /// nothing after the end.
        /// </summary>
        public void Stop()
        {
            CancellationTokenSource cts = null;
            TransferState oldState;
            TransferState newState;
            lock (_sync)
            {
                var running = _runTask != null && !_runTask.IsCompleted;
                oldState = _state;
                if (!running)
                {
                    if (_state != TransferState.NotStarted)
                        return;
                    newState = TransferState.Cancelled;
                }
                else
                {
                    if (IsFinal(_state) || _state == TransferState.Cancelling || (_cts != null && _cts.IsCancellationRequested))
                        return;
                    newState = TransferState.Cancelling;
                    cts = _cts;
                }
                _state = newState;
                _pauseGate.Open();
            }

            Raise(StateChanged, new TransferStateChangedEventArgs(this, newState, oldState));
            RaiseProgress(true);
            if (cts == null)
                return;

            try
            {
                cts.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
            if (_resolver.IsWaitingForUser)
                _resolver.DismissPrompt();
        }

        /// <summary>
        /// Holds the transfer between items and chunks; running requests finish first.
        /// </summary>
        public void Pause()
        {
            TransferState oldState;
            lock (_sync)
            {
                if (_state != TransferState.Transferring)
                    return;
                oldState = _state;
                _pauseGate.Close();
                _state = TransferState.Paused;
            }
            Raise(StateChanged, new TransferStateChangedEventArgs(this, TransferState.Paused, oldState));
            RaiseProgress(true);
        }

        public void Resume()
        {
            TransferState oldState;
            lock (_sync)
            {
                if (_state != TransferState.Paused)
                    return;
                oldState = _state;
                _pauseGate.Open();
                _state = TransferState.Transferring;
            }
            Raise(StateChanged, new TransferStateChangedEventArgs(this, TransferState.Transferring, oldState));
            RaiseProgress(true);
        }

        /// <summary>
        /// Completes at once unless the transfer is paused, then when it is resumed or stopped.
        /// </summary>
        public Task WaitIfPausedAsync(CancellationToken cancellationToken)
        {
            return _pauseGate.WaitAsync(cancellationToken);
        }

        /// <summary>
        /// Runs an IsFullyNative transfer: every root item is moved (or copied) by the provider
        /// in one call. Ends Completed, or Failed with the exception rethrown.
        /// </summary>
        public async Task StartNatively()
        {
            lock (_sync)
            {
                if (_runTask != null && !_runTask.IsCompleted)
                    throw new InvalidOperationException("The transfer is already running.");
            }

            try
            {
                TransferException = null;
                var connection = ConnectionManagerProvider.GetConnectionManager(RequireAccount(DestinationAccount, "destination"));
                SetState(TransferState.Transferring);
                foreach (var item in _rootItems)
                {
                    if (item.Done)
                        continue;
                    SetItemState(item, ItemTransferState.Active);
                    var source = SourceEntryOf(item);
                    var result = Type == TransferType.Move
                        ? await connection.Move(source, DestinationFolder, null).ConfigureAwait(false)
                        : await connection.Copy(source, DestinationFolder, null).ConfigureAwait(false);
                    _results[item] = result;
                    Interlocked.Add(ref _completedBytes, Math.Max(0, item.Size));
                    if (!item.IsDirectory)
                        Interlocked.Increment(ref _uploadedFilesCount);
                    SetItemState(item, ItemTransferState.Completed);
                }
                SetState(TransferState.Completed);
            }
            catch (Exception ex)
            {
                TransferException = ex;
                foreach (var item in _rootItems.Where(i => i.State == ItemTransferState.Active))
                {
                    item.ErrorDetails = ex.Message;
                    SetItemState(item, ItemTransferState.Failed);
                }
                SetState(TransferState.Failed);
                throw;
            }
            finally
            {
                RaiseProgress(true);
            }
        }

        #endregion

        #region Item bookkeeping

        /// <summary>
        /// Called by the TransferApis with the bytes of <paramref name="file"/> sent so far.
        /// </summary>
        public void UpdateItemProgress(TransferFile file, long transferredBytes)
        {
            if (file != null)
                file.TransferredBytes = transferredBytes;
            _compressor?.ReportArchiveProgress(file, transferredBytes);
            RaiseProgress(false);
        }

        internal void ChangeState(TransferState state) => SetState(state);

        internal void ChangeItemState(TransferFile item, ItemTransferState state) => SetItemState(item, state);

        /// <summary>
        /// A file that went into the archive counts as sent.
        /// </summary>
        internal void CountPacked(TransferFile item)
        {
            Interlocked.Add(ref _completedBytes, Math.Max(0, item.Size));
            Interlocked.Increment(ref _uploadedFilesCount);
        }

        /// <summary>
        /// Every item found while preparing, depth first, with its path below the transfer's
        /// root ("folder/sub/file.txt").
        /// </summary>
        internal IEnumerable<(TransferFile Item, string RelativePath)> EnumerateTree()
        {
            var stack = new Stack<(TransferFile Item, string RelativePath)>();
            foreach (var root in _rootItems.AsEnumerable().Reverse())
                stack.Push((root, root.Name));
            while (stack.Count > 0)
            {
                var current = stack.Pop();
                yield return current;
                if (current.Item.IsDirectory && _listings.TryGetValue(current.Item.FullName, out var children))
                {
                    foreach (var child in children.AsEnumerable().Reverse())
                        stack.Push((child, current.RelativePath + "/" + child.Name));
                }
            }
        }

        /// <summary>
        /// Wraps a copy of <paramref name="entry"/> and counts it.
        /// </summary>
        private TransferFile Register(FileEntryBase entry)
        {
            var item = new TransferFile(entry.ShallowCopy());
            lock (_sync)
            {
                if (!entry.IsDirectory)
                    _items.Add(item.File);
                _allFiles.Add(item);
                _sourceEntries[item] = entry.ShallowCopy();
            }
            if (entry.IsDirectory)
            {
                Interlocked.Increment(ref _foldersCount);
            }
            else
            {
                Interlocked.Increment(ref _filesCount);
                Interlocked.Add(ref _totalSize, Math.Max(0, entry.Size));
            }
            return item;
        }

        private FileEntryBase SourceEntryOf(TransferFile item)
        {
            lock (_sync)
                return _sourceEntries.TryGetValue(item, out var entry) ? entry : item.File;
        }

        private TransferFile FindItem(FileEntryBase source)
        {
            lock (_sync)
            {
                var index = _originalItems.IndexOf(source);
                if (index >= 0)
                    return _rootItems[index];
                var byInstance = _allFiles.FirstOrDefault(f => ReferenceEquals(f.File, source));
                if (byInstance != null)
                    return byInstance;
                // Another instance of the same entry: same account and path.
                foreach (var pair in _sourceEntries)
                {
                    if (pair.Value.AccountId == source.AccountId && string.Equals(pair.Value.FullName, source.FullName, StringComparison.Ordinal))
                        return pair.Key;
                }
                return null;
            }
        }

        private void SetItemState(TransferFile item, ItemTransferState newState)
        {
            ItemTransferState oldState;
            lock (_sync)
            {
                oldState = item.State;
                if (oldState == newState)
                    return;
                item.State = newState;
            }

            if (newState == ItemTransferState.Active)
                _activeItems[item] = 0;
            else
                _activeItems.TryRemove(item, out _);

            Raise(ItemStateChanged, new TransferItemStateChangedEventArgs(this, item, newState, oldState));
        }

        #endregion

        #region State and events

        private void SetState(TransferState newState)
        {
            TransferState oldState;
            lock (_sync)
            {
                oldState = _state;
                if (oldState == newState)
                    return;
                _state = newState;
            }
            Raise(StateChanged, new TransferStateChangedEventArgs(this, newState, oldState));
            RaiseProgress(true);
        }

        private void RaiseProgress(bool force)
        {
            var now = DateTime.UtcNow.Ticks;
            var last = Interlocked.Read(ref _lastProgressTicks);
            if (!force && now - last < TimeSpan.TicksPerMillisecond * 250)
                return;
            if (!force && Interlocked.CompareExchange(ref _lastProgressTicks, now, last) != last)
                return;
            if (force)
                Interlocked.Exchange(ref _lastProgressTicks, now);
            Raise(ProgressUpdated, new TransferProgressUpdatedEventArgs(this, CurrentProgress));
        }

        private void RaiseItemsDiscovered()
        {
            Raise(ItemsDiscovered, new TransferItemsDiscoveredEventArgs(this, FilesCount + FoldersCount));
        }

        /// <summary>
        /// A failing subscriber is logged and does not disturb the transfer.
        /// </summary>
        private void Raise<T>(EventHandler<T> handler, T args)
        {
            if (handler == null)
                return;
            foreach (EventHandler<T> subscriber in handler.GetInvocationList())
            {
                try
                {
                    subscriber(this, args);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Transfer event handler failed");
                }
            }
        }

        #endregion

        #region Helpers

        private static bool IsFinal(TransferState state)
        {
            return state == TransferState.Completed || state == TransferState.Cancelled || state == TransferState.Failed
                   || state == TransferState.CompletedWithLostFile;
        }

        private void EnsureNotRunning()
        {
            lock (_sync)
            {
                if (_runTask != null && !_runTask.IsCompleted)
                    throw new InvalidOperationException("The transfer options cannot change while it runs.");
            }
        }

        private static AccountBase FindAccount(int accountId)
        {
            try
            {
                return AccountsProvider.Instance?.Get(accountId);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static AccountBase RequireAccount(AccountBase account, string role)
        {
            return account ?? throw new InvalidOperationException($"The {role} account of the transfer is not known.");
        }

        private SettingsTransfers TransferSettings
        {
            get
            {
                try
                {
                    return SettingsService?.GetSettings<SettingsTransfers>();
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public override string ToString()
        {
            return $"{Type} of {_originalItems.Count} item(s) to {DestinationFolder?.FullName} ({State})";
        }

        #endregion
    }
}
