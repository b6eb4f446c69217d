/*
 * Builds a searchable command palette dialog that lists recent files, favorites, storage accounts
 * and fixed actions, and runs the chosen entry's action. On load, the entries from every source
 * are gathered into one observable collection. A grouped, custom-sorted and filtered collection
 * view is then laid over that collection. Each change to the query rescores every entry with a
 * fuzzy matcher, refreshes the view and moves the selection to the best match. Keyboard and mouse
 * handlers, attached to the dialog on load and detached on closing, close the palette first and
 * then run the entry's action on the dispatcher.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Notifications;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Views;
using DalmeLio.Models.RecentFiles;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.Requests.Services;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog;
using IconAliases = DalmeLio.Browser.Misc.IconAliases;
using IconColors = DalmeLio.Browser.Misc.IconColors;

namespace DalmeLio.Dialogs.ViewModels
{
    public class CommandPaletteViewModel : DialogViewModel<CommandPaletteDialog>
    {
        #region Fields

        /// <summary>
        /// Backs ShowEmptyState, which is true when the filter leaves no visible entry.
        /// </summary>
        private bool emptyState;
        private string query = string.Empty;
        private ICollectionView resultsView;
        /// <summary>
        /// Index into the visible entries in view order, not into the results collection; -1 means
        /// nothing is selected.
        /// </summary>
        private int selectedIndex = -1;
        private ITriggerService triggerService;
        private IFavoritesService favoritesService;

        private IRecentFilesRequestsService recentFilesRequestsService;
        private readonly object searchIcon = CreateIcon("MagnifyingGlass", 16);
        /// <summary>
        /// Static and frozen, so one brush is shared by every palette instance and every folder
        /// icon.
        /// </summary>
        private static readonly Brush folderBrush = CreateBrush("#FFD100");
        /// <summary>
        /// Holds every loaded entry, whether it matches or not; the query only toggles each entry's
        /// IsMatch flag and never removes entries.
        /// </summary>
        private readonly ObservableCollection<PaletteEntry> results = new ObservableCollection<PaletteEntry>();

        #endregion

        public CommandPaletteViewModel()
        {
        }

        #region Properties

        public ITriggerService TriggerService
        {
            get { return this.triggerService; }
            set { this.triggerService = value; }
        }

        public IFavoritesService FavoritesService
        {
            get { return this.favoritesService; }
            set { this.favoritesService = value; }
        }
        
        public IRecentFilesRequestsService RecentFilesRequestsService
        {
            get { return this.recentFilesRequestsService; }
            set { this.recentFilesRequestsService = value; }
        }
        
        public override string Title
        {
            get { return Loc.Get("CommandPalette"); }
        }

        public override object Icon
        {
            get { return FlatIcon.Get("MagnifyingGlass"); }
        }

        public object SearchIcon
        {
            get { return this.searchIcon; }
        }

        public ObservableCollection<PaletteEntry> Results
        {
            get { return this.results; }
        }

        public ICollectionView ResultsView
        {
            get { return this.resultsView; }
            private set { this.resultsView = value; }
        }

        public string Query
        {
            get { return this.query; }
            // Setting the query rescores at once. Before OnLoaded creates the view, UpdateResults
            // still runs, but the view refresh is skipped and the visible list comes back empty.
            set
            {
                this.query = value ?? string.Empty;
                this.RaisePropertyChanged(nameof(this.Query));
                this.UpdateResults();
            }
        }

        public int SelectedIndex
        {
            get { return this.selectedIndex; }
            set
            {
                this.selectedIndex = value;
                this.RaisePropertyChanged(() => this.SelectedIndex);
            }
        }

        public bool ShowEmptyState
        {
            get { return this.emptyState; }
            private set
            {
                this.emptyState = value;
                this.RaisePropertyChanged(() => this.ShowEmptyState);
            }
        }

        #endregion

        protected override async Task OnLoaded()
        {
            // Entries are loaded before the view exists, so adding them does not trigger per-item
            // view updates or sorting.
            await this.LoadResultsAsync();

            // The default view of an ObservableCollection is a ListCollectionView, so the cast two
            // lines below holds. Grouping uses GroupHeader, ordering uses the comparer, and the
            // filter hides entries whose IsMatch is false.
            this.ResultsView = CollectionViewSource.GetDefaultView(this.results);
            this.ResultsView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(PaletteEntry.GroupHeader)));
            ((ListCollectionView) this.ResultsView).CustomSort = new PaletteEntryComparer();
            this.ResultsView.Filter = item => ((PaletteEntry) item).IsMatch;
            // ResultsView has a private setter that raises no notification, so bindings learn of
            // the new view only here. UpdateResults then applies any query typed before loading
            // finished.
            this.RaisePropertyChanged(() => this.ResultsView);
            this.UpdateResults();

            this.Dialog.SearchBox.Focus();
            // PreviewKeyDown lets the palette handle arrow, Enter and Escape keys before the text
            // box consumes them.
            this.Dialog.SearchBox.PreviewKeyDown += this.OnSearchKeyDown;
            this.Dialog.ResultsList.PreviewMouseLeftButtonUp += this.OnResultMouseUp;

            await base.OnLoaded();
        }

        protected override Task OnClosing(System.ComponentModel.CancelEventArgs args)
        {
            // The handlers are removed only when a dialog exists; they were attached in OnLoaded.
            if (this.Dialog != null)
            {
                this.Dialog.SearchBox.PreviewKeyDown -= this.OnSearchKeyDown;
                this.Dialog.ResultsList.PreviewMouseLeftButtonUp -= this.OnResultMouseUp;
            }

            return base.OnClosing(args);
        }

        #region Data gathering

        private async Task LoadResultsAsync()
        {
            // Sources are appended in a fixed order: recent, favorites, storages, actions. Each
            // source catches and logs its own failures, so one failing source does not hide the
            // others.
            List<PaletteEntry> entries = new List<PaletteEntry>();
            entries.AddRange(await this.GetRecentResults());
            entries.AddRange(await this.GetFavoritesResults());
            entries.AddRange(this.GetAccountResults());
            entries.AddRange(this.GetActionResults());
            foreach (PaletteEntry entry in entries)
            {
                this.Results.Add(entry);
            }
        }

        private async Task<IEnumerable<PaletteEntry>> GetRecentResults()
        {
            List<PaletteEntry> entries = new List<PaletteEntry>();
            try
            {
                List<RecentFileItem> recentFiles = await this.RecentFilesRequestsService.GetAll();
                int order = 0;
                // Only the 20 most recently added items are kept. BaseOrder counts up from 0 in
                // that newest-first order. Items whose account is no longer known are skipped
                // without using an order number.
                foreach (RecentFileItem item in recentFiles.OrderByDescending(x => x.Added).Take(20))
                {
                    FileEntryBase file = item.File;
                    AccountBase account = AccountsProvider.Instance.Get(file.AccountId);
                    if (account == null)
                    {
                        continue;
                    }

                    string parent = item.ParentFolder?.Name;
                    // Example: account "Drive" with parent "Photos" gives "Drive / Photos". A
                    // parent named "drive" matches the account title case-insensitively, so the
                    // subtitle is just "Drive".
                    string subtitle = !string.IsNullOrEmpty(parent) &&
                                      !string.Equals(parent, account.Title, System.StringComparison.OrdinalIgnoreCase)
                        ? account.Title + " / " + parent
                        : account.Title;
                    entries.Add(new PaletteEntry(PaletteGroup.Recent, Loc.Get("Recent"))
                    {
                        Title = file.Name,
                        Subtitle = subtitle,
                        Icon = CreateFileIcon(file, 18),
                        BaseOrder = order++,
                        Activate = () => this.TriggerService.Push(new NavigateToFileNotification(file)),
                    });
                }
            }
            catch (System.Exception exc)
            {
                // Any failure, including from the service call, drops the entire recent group but
                // still returns an empty list.
                Log.Error(exc, "Could not load recent files for command palette");
            }

            return entries;
        }

        private static object CreateFileIcon(FileEntryBase file, double size)
        {
            // Directories get the shared yellow folder brush; files try a type-specific icon
            // first.
            if (file.IsDirectory)
            {
                FlatIcon folderIcon = CreateIcon("Folder", size);
                folderIcon.Color = folderBrush;
                return folderIcon;
            }
            
            // The extension is reduced to bare uppercase letters. For example, ".pdf" becomes
            // "PDF", which yields the icon id "FileTypePDF" unless the alias table maps PDF to
            // another id.
            string extension = CommonHelper.GetExtension(file.Name).TrimStart('.').ToUpper();
            if (!string.IsNullOrEmpty(extension))
            {
                string iconId = IconAliases.Aliases.TryGetValue(extension, out string alias) ? alias : extension;
                FlatIcon icon = FlatIcon.Get("FileType" + iconId);
                // A missing icon or one with no visual falls through to the generic file icon.
                if (icon?.Visual != null)
                {
                    icon.Width = size;
                    icon.Height = size;
                    icon.Color = IconColors.GetColor(extension);
                    return icon;
                }
            }
            
            return CreateIcon("File", size);
        }
        
        private IEnumerable<PaletteEntry> GetAccountResults()
        {
            List<PaletteEntry> entries = new List<PaletteEntry>();
            foreach (AccountBase account in AccountsProvider.Instance.Accounts.OrderBy(x => x.OrderIndex))
            {
                try
                {
                    // The root folder is fetched now, while the palette is built, and the entry's
                    // action captures it. If it throws, only that account is logged and left out.
                    FileEntryBase root = ApiProvider.GetApi(account).GetRootFolder();
                    entries.Add(new PaletteEntry(PaletteGroup.Storages, Loc.Get("Storages"))
                    {
                        Title = account.Title,
                        Subtitle = account.ProviderDisplayName,
                        Icon = CreateAccountIcon(account, 18),
                        Activate = () => this.TriggerService.Push(new NavigateToFolderNotification(root)),
                    });
                }
                catch (System.Exception exc)
                {
                    Log.Error(exc, "Could not load root folder for {Title}", account.Title);
                }
            }
            return entries;
        }

        private async Task<IEnumerable<PaletteEntry>> GetFavoritesResults()
        {
            List<PaletteEntry> entries = new List<PaletteEntry>();
            try
            {
                // Favorites keep the order the service returns and set no BaseOrder. Entries whose
                // account is unknown are skipped.
                foreach (FileEntryBase file in (await this.FavoritesService.GetAll()))
                {
                    AccountBase account = AccountsProvider.Instance.Get(file.AccountId);
                    if (account == null)
                    {
                        continue;
                    }

                    entries.Add(new PaletteEntry(PaletteGroup.Favorites, Loc.Get("Favorites"))
                    {
                        Title = file.Name,
                        Subtitle = account.Title,
                        Icon = CreateFileIcon(file, 18),
                        Activate = () => this.TriggerService.Push(new NavigateToFileNotification(file)),
                    });
                }
            }
            catch (System.Exception exc)
            {
                Log.Error(exc, "Could not load favorites for command palette");
            }

            return entries;
        }

        private IEnumerable<PaletteEntry> GetActionResults()
        {
            string group = Loc.Get("Actions");
            // Action entries have no subtitle and come last in the results collection.
            return new List<PaletteEntry>
            {
                new PaletteEntry(PaletteGroup.Actions, group)
                {
                    Title = Loc.Get("AddNewStorage"),
                    Icon = CreateIcon("Plus", 18),
                    Activate = this.AddStorage,
                },
                new PaletteEntry(PaletteGroup.Actions, group)
                {
                    Title = Loc.Get("Settings"),
                    Icon = CreateIcon("Settings", 18),
                    Activate = this.ShowSettings,
                },
                new PaletteEntry(PaletteGroup.Actions, group)
                {
                    Title = Loc.Get("Help"),
                    Icon = CreateIcon("Question", 18),
                    Activate = this.ShowSettings,
                },
            };
        }

        #endregion

        #region Filtering and ranking

        private void UpdateResults()
        {
            // The query is trimmed and lowercased before matching, so "  Set " and "set" score the
            // same.
            string query = this.query.Trim().ToLowerInvariant();
            bool hasQuery = !string.IsNullOrEmpty(query);
            foreach (PaletteEntry entry in this.Results)
            {
                // An empty query shows everything with equal score 0, which leaves ordering to the
                // comparer.
                if (!hasQuery)
                {
                    entry.Score = 0;
                    entry.IsMatch = true;
                    continue;
                }

                // A score of int.MinValue means no match. Matching entries keep their score, and
                // non-matches are reset to 0.
                int score = FuzzyMatcher.Score(query, entry.MatchText);
                entry.IsMatch = score > int.MinValue;
                entry.Score = entry.IsMatch ? score : 0;
            }

            // The filter and sort are not live, so Refresh is what re-applies IsMatch and the
            // comparer after rescoring.
            this.ResultsView?.Refresh();

            List<PaletteEntry> visible = this.GetVisibleEntries();
            this.ShowEmptyState = visible.Count == 0;
            // With a query, the selection goes to the highest score. Ties keep the earlier entry
            // because only a strictly greater score replaces it; for example, visible scores 5, 9,
            // 9 select index 1. With no query, the first entry is selected.
            this.SelectedIndex = visible.Count == 0
                ? -1
                : hasQuery
                    ? visible.IndexOf(visible.Aggregate((best, next) => next.Score > best.Score ? next : best))
                    : 0;
        }

        private List<PaletteEntry> GetVisibleEntries()
        {
            // The visible list is enumerated from the view, so it reflects the current filter and
            // sort. Before loading it is empty.
            return this.ResultsView?.Cast<PaletteEntry>().ToList() ?? new List<PaletteEntry>();
        }

        #endregion

        #region Input handling

        private void OnSearchKeyDown(object sender, KeyEventArgs args)
        {
            switch (args.Key)
            {
                case Key.Down:
                    this.MoveSelection(1);
                    // Handled stops the text box from moving its caret or otherwise reacting to
                    // the navigation keys.
                    args.Handled = true;
                    break;
                case Key.Up:
                    this.MoveSelection(-1);
                    args.Handled = true;
                    break;
                case Key.Enter:
                    this.ActivateSelected();
                    args.Handled = true;
                    break;
                case Key.Escape:
                    args.Handled = true;
                    // Not awaited on purpose: the key handler is synchronous.
                    _ = this.CloseDialog(false);
                    break;
            }
        }

        /// <summary>
        /// The selection wraps at both ends. With 5 visible entries, moving down from 4 gives 5,
        /// which wraps to 0. Moving up from 0 gives -1, which wraps to 4. From no selection (-1),
        /// Down goes to 0.
        /// </summary>
        private void MoveSelection(int direction)
        {
            List<PaletteEntry> visible = this.GetVisibleEntries();
            if (visible.Count == 0)
            {
                return;
            }

            int newIndex = this.SelectedIndex + direction;
            if (newIndex < 0)
            {
                newIndex = visible.Count - 1;
            }

            if (newIndex >= visible.Count)
            {
                newIndex = 0;
            }

            this.SelectedIndex = newIndex;
            // ScrollIntoView keeps the newly selected entry on screen when the list scrolls.
            this.Dialog.ResultsList.ScrollIntoView(visible[newIndex]);
        }

        private void OnResultMouseUp(object sender, MouseButtonEventArgs args)
        {
            // Clicks can land on any element inside a row, so the handler walks up to the
            // enclosing ListBoxItem to reach the entry.
            ListBoxItem item = GuiUtils.FindParent<ListBoxItem>(args.OriginalSource as DependencyObject);
            if (item?.DataContext is PaletteEntry entry)
            {
                this.ActivateEntry(entry);
            }
        }

        private void ActivateSelected()
        {
            List<PaletteEntry> visible = this.GetVisibleEntries();
            // The bounds check covers the -1 "no selection" case as well as an index left stale by
            // a refresh.
            if (this.SelectedIndex >= 0 && this.SelectedIndex < visible.Count)
            {
                this.ActivateEntry(visible[this.SelectedIndex]);
            }
        }

        private async void ActivateEntry(PaletteEntry entry)
        {
            // The action is copied before closing, so it is still available to the dispatcher
            // callback after the dialog is gone.
            System.Action activate = entry.Activate;
            await this.CloseDialog(false);
            // Run the target command only after the palette closed.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() => activate()),
                DispatcherPriority.Background);
        }
        #endregion

        #region Actions and helpers

        private void AddStorage()
        {
            this.TriggerService.Push(new OpenAddNewStorageDialog());
        }

        private void ShowSettings()
        {
            this.TriggerService.Push(new ShowSettingsPageNotification());
        }

        /// <summary>
        /// FlatIcon.Get's result is dereferenced without a null check, unlike the file-type path in
        /// CreateFileIcon.
        /// </summary>
        private static FlatIcon CreateIcon(string id, double size)
        {
            FlatIcon icon = FlatIcon.Get(id);
            icon.Width = size;
            icon.Height = size;
            return icon;
        }

        private static Brush CreateBrush(string colorString)
        {
            // Freezing makes the brush unmodifiable, which lets it be shared in a static field.
            Brush brush = (Brush) new BrushConverter().ConvertFromString(colorString);
            brush.Freeze();
            return brush;
        }

        private static object CreateAccountIcon(AccountBase account, double size)
        {
            // If building the Uri or the bitmap throws, the account falls back to a plain folder
            // icon instead of losing its entry.
            try
            {
                return new Image
                {
                    Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(account.SmallLogoResourcePath)),
                    Width = size,
                    Height = size,
                };
            }
            catch (System.Exception)
            {
                return CreateIcon("Folder", size);
            }
        }

        #endregion
    }
}
