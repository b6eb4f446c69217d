/*
 * Provides a browser item backed by a storage entry, looking up its account and choosing whether
 * folder content comes from the account cache or from an online fetch. GetContent returns a cached
 * snapshot when allowed and, if the cache is not recently updated, starts an online fetch in the
 * background. Otherwise it awaits GetOnlineContent. The online fetch keeps a cancellation token
 * source that StopLoading uses to abandon a pending load. Subfolders come from the cache, with
 * special folders added for drive entries.
 */
namespace DalmeLio.Browser.Item
{
    using DalmeLio.Browser.Misc;
    using DalmeLio.Core.Base;
    using DalmeLio.Core.Misc;
    using DalmeLio.Core.Models;
    using NeatView.Misc;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The storage content item view model.
    /// </summary>
    /// <seealso cref="DalmeLio.Browser.Item.BrowserItemViewModel" />
    public class StorageContentItemViewModel : BrowserItemViewModel
    {
        /// <summary>
        /// Replaced on every online fetch, so StopLoading cancels only the most recent one.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="StorageContentItemViewModel" /> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public StorageContentItemViewModel(FileEntryBase model) : base(model) { }

        /// <summary>
        /// Gets the account.
        /// </summary>
        public sealed override AccountBase Account
        {
            get
            {
                // Looked up on every access from the model's account ID; nothing is stored on the
                // item.
                return AccountsProvider.Instance.Get(this.Model.AccountId);
            }
        }

        /// <summary>
        /// Checks if this folder has subfolders or not.
        /// </summary>
        /// <returns>True if it has subfolders, false otherwise.</returns>
        public override bool HasSubFolders
        {
            get
            {
                // Non-directories short-circuit, so the cache is never queried for files.
                return this.IsDirectory && this.Account.Cache.HasSubFolders(this.Model);
            }
        }

        /// <summary>
        /// Gets the content of this folder, containing files and other sub folders.
        /// </summary>
        /// <param name="refresh">A value indicating whether to get fresh content or not.</param>
        /// <returns>Task execution body.</returns>
        public override Task<ObservableCollection<BrowserItemViewModel>> GetContent(bool refresh = false)
        {
            try
            {
                var isRootFolder = Account.ProviderName == ResourceStringLoader.GetString(-1412318765) && Model.Type == StorageEntryType.Folder && Model.ID == "root?driveType=personal";

                // The cache is skipped on refresh, for the account with ID 1000, or for the
                // personal root folder. Otherwise it is used when it has content or was recently
                // updated. Example: refresh is false and the cache holds stale content, so a
                // background fetch starts and the cached items are returned at once.
                if (!(refresh || Account.ID == 1000 || isRootFolder) && (Account.Cache.HasContent(this.Model) || Account.Cache.IsContentRecentlyUpdated(this.Model)))
                {
                    if (!Account.Cache.IsContentRecentlyUpdated(this.Model))
                    {
                        // The fetch is not awaited and its returned collection is discarded here,
                        // but it still sets IsBusy and raises the display property changes.
                        _ = this.GetOnlineContent();
                    }

                    return Task.FromResult(GetCachedContent());
                }
            }
            catch (Exception ex)
            {
                // Any exception falls through to the online fetch below; the cache is reset only
                // when the message contains this text.
                if (ex.Message?.Contains("cache recently updated") ?? false)
                {
                    Account.Cache.ResetCache();
                }
            }

            return this.GetOnlineContent();
        }

        /// <summary>
        /// Stops the loading of the item.
        /// </summary>
        public override void StopLoading()
        {
            IsBusy = false;
            // Cancelling completes the pending delay in GetOnlineContent, which ends that wait.
            this.cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Gets the sub folders.
        /// </summary>
        /// <returns>All sub folders returned from the cache.</returns>
        protected override IEnumerable<BrowserItemViewModel> GetSubFolders()
        {
            // The probe covers building the list. The filtering and sorting in the returned
            // sequence are lazy and run when the caller enumerates it.
            using (var scope = PerfProbe.Measure(nameof(StorageContentItemViewModel)))
            {
                return GetSubFolderCollection();
            }
        }

        private IEnumerable<BrowserItemViewModel> GetSubFolderCollection()
        {
            var items = new List<BrowserItemViewModel>();
            if (Model.Type == StorageEntryType.Drive)
            {
                items.AddRange(this.GetDrive());
            }

            var subFolders = this.Account.Cache.GetSubFolders(this.Model);
            items.AddRange(subFolders.Select(BrowserItem.Create));
            // Only directory types are kept, with fixed items first and then by name.
            return items.Where(x => x.Model.Type.IsDirectoryType()).OrderByDescending(x => x.IsFixed).ThenBy(x => x.Name);
        }

        private List<BrowserItemViewModel> GetDrive()
        {
            var list = new List<BrowserItemViewModel>();
            var items = ConnectionManagerProvider.GetConnectionManager(this.Account).GetSpecialFolders();

            foreach (var item in items)
            {
                // The full name is given a "Virtual\" prefix before the item is wrapped.
                item.FullName = "Virtual\\" + item.Name;
                list.Add(BrowserItem.Create(item));
            }

            return list;
        }

        private ObservableCollection<BrowserItemViewModel> GetCachedContent()
        {
            var models = this.Account.Cache.GetContent(this.Model).ToList();
            // Folders come first, then entries are sorted by name within each group.
            return new ObservableCollection<BrowserItemViewModel>(models.Select(BrowserItem.Create).OrderByDescending(x => x.Model.Type.IsDirectoryType()).ThenBy(x => x.Name));
        }

        private async Task<ObservableCollection<BrowserItemViewModel>> GetOnlineContent()
        {
            this.cancellationTokenSource = new CancellationTokenSource();
            this.IsBusy = true;

            try
            {
                // A delay of -1 never finishes by itself, so it only completes when the token is
                // cancelled.
                Task delay = Task.Delay(-1, this.cancellationTokenSource.Token);
                Task<List<FileEntryBase>> content = this.Manager.GetFolderContent(this.Model);
                if (await Task.WhenAny(content, delay) == delay)
                {
                    // Awaiting the cancelled delay rethrows its cancellation to the caller.
                    await delay;
                    return null;
                }

                return new ObservableCollection<BrowserItemViewModel>((await content)
                    .OrderByDescending(x => x.Type.IsDirectoryType()).ThenBy(x => x.Name)
                    .Select(BrowserItem.Create));
            }
            finally
            {
                // Runs on success, cancellation or failure, so the busy flag and the display image
                // and icon bindings are always refreshed.
                this.IsBusy = false;

                this.RaisePropertyChanged(nameof(this.DisplayImage));
                this.RaisePropertyChanged(nameof(this.DisplayIcon));
            }
        }
    }
}
