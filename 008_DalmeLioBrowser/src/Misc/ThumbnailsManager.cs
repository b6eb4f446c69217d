/*
 * Produces small bitmap thumbnails for browser items and keeps the downloaded source files in a
 * Thumbnails folder under the app temp directory, each named by a hash, so later requests reuse
 * them. LoadThumbnail queues a load straight from that cache when a non-empty file exists.
 * Otherwise ProcessThumbnail marks the item as in progress and queues generation. Generation
 * checks that the item is still in the open folder, fetches a preview or the file itself with
 * retries, downloads it under the hash name and loads it. A semaphore-guarded set keeps one
 * generation per item at a time, and each item's own semaphore serializes setting its thumbnail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Settings;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Transfers;
using GalaSoft.MvvmLight;
using Polly;
using Polly.Retry;

namespace DalmeLio.Browser.Misc
{
    public class ThumbnailsManager : ViewModelBase, IDisposable
    {
        private static ThumbnailsManager _thumbnailsManager;

        private static readonly string TempDir;
        private static readonly long MaximumFileSize;
        private static readonly FileEntryBase LocalFileEntry;
        /// <summary>
        /// Guards _hashSet, which is touched both before queuing and from queued work after
        /// generation ends.
        /// </summary>
        private readonly SemaphoreSlim _threadBlocker = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Keys of items whose generation is queued or running; a key found here makes further
        /// requests for that item return early.
        /// </summary>
        private readonly HashSet<string> _hashSet = new HashSet<string>();
        /// <summary>
        /// Cancelled in Dispose so that ProcessThumbnail calls still waiting on _threadBlocker stop
        /// waiting.
        /// </summary>
        private readonly CancellationTokenSource _locker = new CancellationTokenSource();
        private readonly ParallelTasksWorker _loadingQueue;
        private readonly ParallelTasksWorker _transferQueue;

        private ThumbnailsManager()
        {
            // Generation, which involves network fetches and downloads, and decoding of files
            // already on disk go to separate queues, so cache hits do not wait behind downloads.
            _loadingQueue = new ParallelTasksWorker(5);
            _transferQueue = new ParallelTasksWorker(10);
        }

        static ThumbnailsManager()
        {
            // The setting is multiplied by 1024 twice to get bytes, e.g. 5 becomes 5,242,880;
            // GetThumbnailPreview compares file sizes against this.
            MaximumFileSize = SettingsProvider.Instance.GetSettings<SettingsBrowser>().MaximumImageSizeForPreview * 1024 * 1024;
            TempDir = Path.Combine(AppInfoProvider.Instance.TempDir, "Thumbnails");
            if (!Directory.Exists(TempDir))
            {
                Directory.CreateDirectory(TempDir);
            }

            var localDir = CommonHelper.ConvertWindowsPathToUnixPath(TempDir);
            // The temp folder is resolved as a local-account entry so TransferFactory.Start can
            // use it as the download destination.
            LocalFileEntry = ConnectionManagerProvider.GetConnectionManager(AccountsProvider.Instance.LocalAccount).GetItemByPath(localDir, true);
        }

        public static ThumbnailsManager Instance => _thumbnailsManager ?? (_thumbnailsManager = new ThumbnailsManager().BuildUp());

        public void LoadThumbnail(BrowserItemViewModel item, BrowserViewModel browserVm)
        {
            // The cache name depends on account, full name, modification time and size, so a
            // changed file hashes to a new name and its old thumbnail is not reused.
            var hash = CalculateHash(item);
            var path = CheckExist(item, hash);

            if (path != null)
            {
                _transferQueue.AddNewWorkItem(() => LoadImageAndRefreshThumbnailAsync(item, path));
                return;
            }

            ProcessThumbnail(item, browserVm);
        }

        private async void ProcessThumbnail(BrowserItemViewModel item, BrowserViewModel browserVm)
        {
            string key = string.Format(ResourceStringLoader.GetString(-1412321444), item.Account.ID, item.Model.ItemId);

            // Checking and adding happen under the semaphore so two concurrent requests for the
            // same item cannot both pass the Contains test.
            await _threadBlocker.WaitAsync(_locker.Token);
            try
            {
                if (_hashSet.Contains(key))
                {
                    return;
                }

                _hashSet.Add(key);
            }
            finally
            {
                _threadBlocker.Release();
            }

            _loadingQueue.AddNewWorkItem(async () =>
            {
                try
                {
                    try
                    {
                        await GenerateThumbnailAsync(item, browserVm);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine(String.Empty);
                    }
                }
                finally
                {
                    // Removal runs whether generation succeeded, returned early or threw, so the
                    // item can be requested again; CancellationToken.None keeps this cleanup wait
                    // from being cancelled.
                    await _threadBlocker.WaitAsync(CancellationToken.None);
                    try
                    {
                        _hashSet.Remove(key);
                    }
                    finally
                    {
                        _threadBlocker.Release();
                    }
                }
            });
        }

        /// <summary>
        /// The extension is appended after the hash so the cached file keeps its type, e.g. a
        /// ".jpg" item is stored as the hash string followed by ".jpg".
        /// </summary>
        private string CalculateHash(BrowserItemViewModel e) => CommonHelper.CalculateMd5Hash($"{e.Model.AccountId}{e.Model.FullName}{e.Model.LastModification}{e.Model.Size}") + e.Model.Extension;

        private string CheckExist(BrowserItemViewModel file, string hash)
        {
            // For account ID 1000 the item's own ID is returned as the load path, with no cache
            // lookup or download.
            if (file.Account.ID == 1000)
            {
                return file.ID;
            }

            if (IsExist(hash))
            {
                return Path.Combine(TempDir, hash);
            }

            return null;
        }

        private static bool IsExist(string hash)
        {
            var info = new FileInfo(Path.Combine(TempDir, hash));

            // A zero-length file is deleted, with errors ignored, and reported as missing, so an
            // empty leftover is regenerated instead of decoded.
            if (info.Exists && info.Length == 0)
            {
                try
                {
                    info.Delete();
                }
                catch
                {
                }
            }

            return info.Exists && info.Length > 0;
        }

        private async Task GenerateThumbnailAsync(BrowserItemViewModel item, BrowserViewModel browserVm)
        {
            // Skips the work when the user has left the item's folder between queuing and running.
            if (!IsNeedRefreshThumbnail(item, browserVm))
            {
                return;
            }

            FileEntryBase entry = null;
            // Any exception from fetching or downloading is retried by this policy; a null entry
            // means no thumbnail is possible and ends generation.
            await GetRetryPolicy().ExecuteAsync(async () =>
            {
                entry = await GetThumbnailPreview(item);
            });

            if (entry == null)
            {
                return;
            }

            await LoadImageAndRefreshThumbnailAsync(item, entry.ID);
        }

        private async Task<FileEntryBase> GetThumbnailPreview(BrowserItemViewModel file)
        {
            var hash = CalculateHash(file);
            FileEntryBase fileEntry = await ApiProvider.GetApi(file.Account).GetPreviewFile(file.Model);
            // Without a native preview, files over the limit get no thumbnail even when raw-file
            // previews are enabled, e.g. with a 5 MiB limit a 6 MiB file returns null here.
            if (fileEntry == null && file.Size > MaximumFileSize)
            {
                return null;
            }

            if (fileEntry == null && SettingsProvider.Instance.GetSettings<SettingsBrowser>().IsShowPreviewOnStoragesWithoutNativeSupport)
            {
                fileEntry = file.Model;
            }

            if (fileEntry == null)
            {
                return null;
            }

            // A copy gets the hash as its name, so the download lands where IsExist will look for
            // it next time and the browser item's own model keeps its real name.
            fileEntry = fileEntry.ShallowCopy();
            fileEntry.Name = hash;
            fileEntry = await TransferFactory.Start(fileEntry, LocalFileEntry);

            if (fileEntry == null)
            {
                // Throwing instead of returning null makes the retry policy in
                // GenerateThumbnailAsync repeat the whole fetch and download.
                throw new Exception("Error downloading");
            }

            return fileEntry;
        }

        private bool IsNeedRefreshThumbnail(BrowserItemViewModel item, BrowserViewModel browserVm)
        {
            try
            {
                // Any failure while reading the current folder or the item's parent counts as not
                // needing a refresh.
                string directory = browserVm.Content.CurrentFolder.FullName;
                string parent = CommonHelper.GetParent(item.FullName);
                return directory == parent;
            }
            catch
            {
                return false;
            }
        }

        private static async Task LoadImageAndRefreshThumbnailAsync(BrowserItemViewModel file, string path)
        {
            // The per-item semaphore stops a cache-hit load and a generation load for the same
            // item from both decoding.
            await file.ThumbnailSemaphore.WaitAsync();
            try
            {
                if (file.HasThumbnail)
                {
                    file.NotifyThumbnailChanged();
                    return;
                }

                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(path);
                // Decoding at width 132 keeps memory small, OnLoad reads the whole file during
                // EndInit so it is not held open afterwards, and Freeze lets the image cross to
                // the UI thread.
                image.DecodePixelWidth = 132;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze();

                // SetThumbnail is marshalled to the dispatcher when called from a queue thread;
                // with no application, or when already on that thread, it is called directly.
                if (Application.Current?.Dispatcher != null &&
                    !Application.Current.Dispatcher.CheckAccess())
                {
                    await Application.Current.Dispatcher.InvokeAsync(() => file.SetThumbnail(image), DispatcherPriority.Background);
                }
                else
                {
                    file.SetThumbnail(image);
                }
            }
            finally
            {
                file.ThumbnailSemaphore.Release();
            }
        }

        /// <summary>
        /// Three retries with a fixed 10-second wait give up to four attempts and 30 seconds of
        /// waiting before the last exception propagates.
        /// </summary>
        private static AsyncRetryPolicy GetRetryPolicy() => Policy.Handle<Exception>().WaitAndRetryAsync(3, (i) => TimeSpan.FromSeconds(10));

        public void Dispose()
        {
            _locker?.Cancel();
            _locker?.Dispose();
            _threadBlocker?.Dispose();
        }
    }
}
