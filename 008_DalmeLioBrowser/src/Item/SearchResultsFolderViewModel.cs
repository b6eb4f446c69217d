/*
 * Presents a virtual "SEARCH" folder whose contents are the items that match a name query or a
 * SearchCriteria, across one or more folders. GetContent starts SearchAsync on a background task
 * once and caches the ObservableCollection that the search fills. With criteria, every folder is
 * walked recursively through its connection manager. Without criteria, folders whose API supports
 * native search are queried first and the rest are walked afterwards. Matches are added on the UI
 * thread as they are found, and StopLoading cancels the shared token source.
 */
namespace DalmeLio.Browser.Item;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Browser;
using Core.Base;
using Core.Misc;
using Core.Models;
using Core.Search;
using Microsoft.Extensions.Logging;
using NeatView.Controls;
using NeatView.Enum;
using NeatView.Misc;
using Requests;
using Serilog;

public sealed class SearchResultsFolderViewModel : BrowserItemViewModel
{
    private readonly BrowserViewModel browserViewModel;
    private readonly List<BrowserItemViewModel> folders;
    private readonly string query;
    private readonly SearchCriteria criteria;
    /// <summary>
    /// Created anew by each GetContent run that starts a search, read by SearchAsync, and cancelled
    /// by StopLoading.
    /// </summary>
    private CancellationTokenSource cancellationToken;
    /// <summary>
    /// Null until the first GetContent call; once set, GetContent returns it without searching
    /// again, so the refresh argument has no effect.
    /// </summary>
    private ObservableCollection<BrowserItemViewModel> searchResult;
    /// <summary>
    /// GlobalIds of folders already walked, shared by all searched folders and never cleared, so a
    /// folder reached by a second path is skipped.
    /// </summary>
    private readonly HashSet<string> searchHashset = new HashSet<string>();
    private readonly AccountBase account;
    private ILogger<SearchResultsFolderViewModel> logger;

    public SearchResultsFolderViewModel(BrowserViewModel browserViewModel, string query,
        List<BrowserItemViewModel> foldersToSearch)
        : this(browserViewModel, query, null, foldersToSearch)
    {
    }

    /// <summary>
    /// NameContains is also passed on as the plain query, but because criteria is set, matching and
    /// the choice of search path both follow the criteria.
    /// </summary>
    public SearchResultsFolderViewModel(BrowserViewModel browserViewModel, SearchCriteria criteria,
        List<BrowserItemViewModel> foldersToSearch)
        : this(browserViewModel, criteria?.NameContains, criteria, foldersToSearch)
    {
    }

    private SearchResultsFolderViewModel(BrowserViewModel browserViewModel, string query, SearchCriteria criteria,
        List<BrowserItemViewModel> foldersToSearch)
    {
        // Both public constructors lead here, and an empty folder list is rejected before any
        // state is set.
        if (!CollectionHelper.Any(foldersToSearch))
        {
            throw new InvalidOperationException("foldersToSearch is empty.");
        }

        this.browserViewModel = browserViewModel;
        this.folders = foldersToSearch;
        this.query = query;
        this.criteria = criteria;

        // A placeholder directory model with a fixed id lets the search results be navigated like
        // an ordinary folder.
        Model = new DummyFileEntry()
        {
            IsDirectory = true,
            ID = "SEARCH",
            Name = "SEARCH",
            FullName = "dalmelio:/search",
            Type = Core.Models.StorageEntryType.Directory,
        };

        // Account and Model.AccountId are set only when exactly one folder is searched; with
        // several folders, Account stays null.
        if (foldersToSearch.Count == 1)
        {
            this.account = foldersToSearch.Single().Account;
            Model.AccountId = Account.ID;
        }
    }

    public override AccountBase Account => this.account;

    public override bool CanCreateSubFolder => false;

    public override bool CanBeDeleted => false;

    public override bool CanUploadFileInto => false;

    public override bool CanTransferInto => false;

    /// <summary>
    /// A new command is built on each get; it cancels the running search and then navigates back.
    /// </summary>
    public System.Windows.Input.ICommand CloseSearchCommand => new DelegateCommand<System.Windows.RoutedEventArgs>((e) =>
    {
        this.StopLoading();
        this.browserViewModel.Navigation.NavigateBackwardCommand.Execute(null);
    });

    public ILogger<SearchResultsFolderViewModel> Logger
    {
        get => this.logger;
        set => this.logger = value;
    }

    /// <summary>
    /// The returned task completes only when SearchAsync ends, though the collection fills up
    /// before then. Cancellation or a failure still reaches ContinueWith, so IsBusy is reset and
    /// the task resolves with whatever was collected rather than faulting.
    /// </summary>
    public override Task<ObservableCollection<BrowserItemViewModel>> GetContent(bool refresh = false)
    {
        if (this.searchResult != null)
        {
            return TaskHelpers.ToCompletedTask(this.searchResult);
        }

        this.IsBusy = true;
        var taskCompletionSource = new TaskCompletionSource<ObservableCollection<BrowserItemViewModel>>();
        // Created before Task.Run so that StopLoading can cancel a search that is already running.
        this.cancellationToken = new CancellationTokenSource();
        this.searchResult = new ObservableCollection<BrowserItemViewModel>();
        this.searchResult.CollectionChanged += (s, e) =>
        {
        };

        Task.Run(this.SearchAsync).ContinueWith(t =>
        {
            // task completed (or cancelled) we are done
            this.IsBusy = false;
            // and set result collection now
            taskCompletionSource.SetResult(this.searchResult);
        });

        return taskCompletionSource.Task;
    }

    protected override object GetFolderIcon()
    {
        return System.Windows.Application.Current.TryFindResource("FTPFolderSearchIconImage");
    }

    /// <summary>
    /// IsBusy is cleared at once, but the search itself stops only at its next cancellation check
    /// after a listing or native search returns.
    /// </summary>
    public override void StopLoading()
    {
        this.IsBusy = false;
        this.cancellationToken?.Cancel();
    }

    public override IEnumerable<MenuItem> GetBrowserToolbarButtons(BrowserViewModel browserViewModel)
    {
        var closeButton = MenuItemFactory.Create(null, this.CloseSearchCommand,
            FlatIcon.Get(ResourceStringLoader.GetString(-1412318928)));
        closeButton.Header = ResourceStringLoader.GetString(-1412318944);
        closeButton.ButtonColor = ButtonColor.Red;
        return new[] { closeButton };
    }

    private async Task SearchAsync()
    {
        this.browserViewModel?.Window.UpdateStatus(Core.Localization.Loc.Get("TEXT_LABEL_SEARCHING"), true);

        try
        {
            if (this.criteria != null)
            {
                await this.SearchWithAccountClientAsync(this.cancellationToken.Token);
            }
            else
            {
                await this.SearchClientSideAsync(this.cancellationToken.Token);
                await this.SearchFoldersAsync(this.cancellationToken.Token);
            }
        }
        finally
        {
            this.browserViewModel?.Window.ClearStatus();
        }
    }

    /// <summary>
    /// Without criteria, this is a case-insensitive substring test, so the query "rep" matches
    /// "Report.pdf".
    /// </summary>
    private bool Matches(FileEntryBase item)
    {
        if (this.criteria == null)
        {
            return CommonHelper.ContainsCaseInsensitive(item.Name, this.query);
        }

        return this.criteria.Matches(item);
    }

    /// <summary>
    /// Handles only folders whose API supports native search, passing the query lowercased.
    /// </summary>
    private async Task SearchClientSideAsync(CancellationToken cancellationToken)
    {
        foreach (var folder in this.folders)
        {
            var api = ApiProvider.GetApi(folder.Account);
            if (!api.SupportNativeSearch)
            {
                continue;
            }

            List<FileEntryBase> subItems;
            try
            {
                subItems = await api.Search(folder.Model, this.query.ToLower());
            }
            catch (Exception ex)
            {
                this.Logger.LogError(ex, "Failed to search folder {FullName}", folder.FullName);
                var search = ConnectionManagerProvider.GetConnectionManager(folder.Account);
                // When native search fails, this folder is walked instead and the loop goes on with
                // the later native-search folders.
                await this.GetContentOfFolderAsync(folder.Model, search, this.searchResult, cancellationToken);
                continue;
            }

            foreach (var subItem in subItems)
            {
                // Results are placed under the virtual search path, so an item named "a.txt" gets
                // the FullName "dalmelio:/search/a.txt".
                subItem.FullName = "dalmelio:/search/" + subItem.Name;
            }

            var items = subItems.Select(BrowserItem.Create).ToList();
            // Checked after conversion but before anything is added, so a cancelled run adds none
            // of this folder's results.
            cancellationToken.ThrowIfCancellationRequested();
            foreach (var subBrowserItem in items)
            {
                GuiUtils.Invoke(() =>
                {
                    this.searchResult.Add(subBrowserItem);
                }, true);
            }
        }
    }

    /// <summary>
    /// Walks exactly the folders that SearchClientSideAsync skipped.
    /// </summary>
    private async Task SearchFoldersAsync(CancellationToken token)
    {
        foreach (var folder in this.folders)
        {
            if (ApiProvider.GetApi(folder.Account).SupportNativeSearch)
            {
                continue;
            }

            var search = ConnectionManagerProvider.GetConnectionManager(folder.Account);
            await this.GetContentOfFolderAsync(folder.Model, search, this.searchResult, token);
        }
    }

    private async Task SearchWithAccountClientAsync(CancellationToken token)
    {
        foreach (var folder in this.folders)
        {
            var search = ConnectionManagerProvider.GetConnectionManager(folder.Account);
            await this.GetContentOfFolderAsync(folder.Model, search, this.searchResult, token);
        }
    }

    private async Task GetContentOfFolderAsync(FileEntryBase folder, ConnectionManagerBase search,
        ObservableCollection<BrowserItemViewModel> result, CancellationToken cancellationToken)
    {
        // A folder with a null FullName bypasses the duplicate check and is always walked.
        if (folder.FullName != null)
        {
            // result could contain the same content a couple of times (because symlinks...)
            var wasNew = this.searchHashset.Add(folder.GlobalId);
            if (!wasNew)
            {
                return;
            }
        }

        try
        {
            var content = await search.GetFolderContent(folder);
            // The check follows each listing, so a cancel takes effect before that folder's
            // matches are added or its subfolders are visited.
            cancellationToken.ThrowIfCancellationRequested();
            foreach (var item in content)
            {
                if (this.Matches(item))
                {
                    GuiUtils.Invoke(() => { result.Add(BrowserItem.Create(item)); }, true);
                }
            }

            // Recursion is depth-first into every subdirectory, whether or not it matched.
            foreach (var subFolder in content.Where(t => t.IsDirectory))
            {
                await this.GetContentOfFolderAsync(subFolder, search, result, cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Search failed on {this.Account}");
            throw;
        }
    }

}
