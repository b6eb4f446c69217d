/*
 * Drives a file browser over cloud accounts. It builds the context menus, toolbar and key
 * bindings, and wires each one to a delegate command whose CanExecute predicate checks either an
 * explicitly passed item or the current selection. Commands that take an item act on that item
 * alone when one is passed, and otherwise on the whole selection. Copy and cut hand items to the
 * shared CopyPasteManager, and paste reads them back and starts a transfer into the current
 * folder, or else pastes a clipboard image. Search, rename, delete, folder creation and image
 * paste run as dialogs on the sub-dialog overlay, while split view and new tabs host further
 * instances of this same view model.
 */
using DalmeLio.Dialogs.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Browser.Notifications;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Services;
using DalmeLio.Core.Search;
using DalmeLio.Models.License;
using DalmeLio.Transfers.Services;
using MenuItem = NeatView.Misc.MenuItem;

namespace DalmeLio.ViewModels.Browser
{
    public partial class CloudBrowserViewModel : BrowserViewModel
    {
        /// <summary>
        /// Folder to navigate to when the view loads; when null, OnLoaded navigates to the home
        /// folder instead.
        /// </summary>
        private readonly BrowserItemViewModel folderToOpen;
        /// <summary>
        /// File opened from OnInitialNavigation before the base navigation runs, and only when
        /// CanOpenItem accepts it.
        /// </summary>
        private readonly BrowserItemViewModel fileToOpen;
        /// <summary>
        /// Secondary browser shown beside this one in split view. ShowInSplitView replaces it and
        /// ToggleSplitView closes it, but the field keeps the last instance after closing.
        /// </summary>
        private CloudBrowserViewModel? splitViewBrowser;
        private DelegateCommand<BrowserItemViewModel>? deleteItemCommand;
        private DelegateCommand<BrowserItemViewModel>? renameCommand;
        private DelegateCommand? batchRenameCommand;
        private DelegateCommand<BrowserItemViewModel>? copyItemCommand;
        private DelegateCommand<BrowserItemViewModel>? cutCommand;
        private DelegateCommand? pasteCommand;
        private DelegateCommand<BrowserItemViewModel>? backupCommand;
        private DelegateCommand<BrowserItemViewModel>? openItemCommand;
        private DelegateCommand? toggleSplitViewCommand;
        private DelegateCommand<BrowserItemViewModel>? showInSplitViewCommand;
        private DelegateCommand<BrowserItemViewModel>? openInNewTabCommand;
        /// <summary>
        /// Assigned from outside after construction; PasteItems and PasteImageAsync call StartNew
        /// on it.
        /// </summary>
        private ITransferService? transferService;
        /// <summary>
        /// Handed to every licensed menu item through CreateLicensedMenuItem.
        /// </summary>
        private ILicensingService? licensingService;

        /// <summary>
        /// Both arguments are only stored here, and navigation waits for OnLoaded. The item-action
        /// commands get a CanExecute predicate, while the open, split view and new tab commands
        /// have none and stay enabled.
        /// </summary>
        public CloudBrowserViewModel(BrowserItemViewModel? folderToOpen = null, BrowserItemViewModel? fileToOpen = null)
        {
            this.folderToOpen = folderToOpen;
            this.fileToOpen = fileToOpen;
            this.Window.PreventAddingToFavorites = true;

            // The home folder is built per instance, so each split view or tab browser gets its
            // own.
            this.Content.HomeFolder = new BrowserItemMenuViewModel(this, false).BuildUp();

            // Delete and rename are stored through setters, so GetDeleteCommand and
            // GetRenameCommand, which the menus, toolbar and key bindings read, return these same
            // instances.
            this.SetDeleteCommand(new DelegateCommand<BrowserItemViewModel>(this.DeleteItems, this.CanDelete));
            this.CreateDirectoryCommand = new DelegateCommand(this.CreateDirectory, this.CanCreateDirectory);
            this.SetRenameCommand(new DelegateCommand<BrowserItemViewModel>(this.RenameItem, this.CanRename));
            this.BatchRenameCommand = new DelegateCommand(this.BatchRename, this.CanBatchRename);
            this.CopyItemCommand = new DelegateCommand<BrowserItemViewModel>(this.CopyItems, this.CanCopy);
            this.CutCommand = new DelegateCommand<BrowserItemViewModel>(this.CutItems, this.CanCut);
            this.PasteCommand = new DelegateCommand(this.PasteItems, this.CanPaste);
            this.BackupCommand = new DelegateCommand<BrowserItemViewModel>(this.CreateBackup, this.CanBackup);
            this.OpenItemCommand = new DelegateCommand<BrowserItemViewModel>(this.OpenItem);

            this.ToggleSplitViewCommand = new DelegateCommand(this.ToggleSplitView);
            this.ShowInSplitViewCommand = new DelegateCommand<BrowserItemViewModel>(this.ShowInSplitView);
            this.OpenInNewTabCommand = new DelegateCommand<BrowserItemViewModel>(this.OpenInNewTab);
        }

        /// <summary>
        /// Every menu, toolbar button and key binding for delete and rename reads the command
        /// through these accessors.
        /// </summary>
        internal DelegateCommand<BrowserItemViewModel>? GetDeleteCommand() { return this.deleteItemCommand; }
        internal void SetDeleteCommand(DelegateCommand<BrowserItemViewModel>? command) { this.deleteItemCommand = command; }
        internal DelegateCommand<BrowserItemViewModel>? GetRenameCommand() { return this.renameCommand; }
        internal void SetRenameCommand(DelegateCommand<BrowserItemViewModel>? command) { this.renameCommand = command; }
        private DelegateCommand? BatchRenameCommand { get => this.batchRenameCommand; set => this.batchRenameCommand = value; }
        private DelegateCommand<BrowserItemViewModel>? CopyItemCommand { get => this.copyItemCommand; set => this.copyItemCommand = value; }
        private DelegateCommand<BrowserItemViewModel>? CutCommand { get => this.cutCommand; set => this.cutCommand = value; }
        private DelegateCommand? PasteCommand { get => this.pasteCommand; set => this.pasteCommand = value; }
        private DelegateCommand<BrowserItemViewModel>? BackupCommand { get => this.backupCommand; set => this.backupCommand = value; }
        private DelegateCommand<BrowserItemViewModel>? OpenItemCommand { get => this.openItemCommand; set => this.openItemCommand = value; }
        public DelegateCommand? ToggleSplitViewCommand { get => this.toggleSplitViewCommand; set => this.toggleSplitViewCommand = value; }
        public DelegateCommand<BrowserItemViewModel>? ShowInSplitViewCommand { get => this.showInSplitViewCommand; set => this.showInSplitViewCommand = value; }
        public DelegateCommand<BrowserItemViewModel>? OpenInNewTabCommand { get => this.openInNewTabCommand; set => this.openInNewTabCommand = value; }
        /// <summary>
        /// Reports split view as disabled and ignores writes, so GetItemContextMenu adds no
        /// OpenInSplitView entry for this class. ToggleSplitView and ShowInSplitView do not check
        /// this flag.
        /// </summary>
        public override bool EnableSplitView { get => false; set { } }
        /// <summary>
        /// Points at the same overlay that all dialogs in this class are shown on.
        /// </summary>
        public override SubDialogOverlay DialogOverlay => this.Dialog.SubDialogOverlay;
        public ITransferService? TransferService { get => this.transferService; set => this.transferService = value; }
        public ILicensingService? LicensingService { get => this.licensingService; set => this.licensingService = value; }

        /// <summary>
        /// Wraps MenuItemBuilder so that each licensed entry is checked against this browser's
        /// LicensingService, which stays null until it is assigned.
        /// </summary>
        private MenuItem CreateLicensedMenuItem(string header, ICommand? command, object? icon, LicenseFeature feature, object? parameter)
        {
            return MenuItemBuilder.CreateLicensedMenuItem(header, command, icon, feature, this.LicensingService, parameter);
        }

        /// <summary>
        /// At the top level, where the current folder has no account, the query goes through a
        /// dialog that lists the home folder's account entries. Inside an account, the base browser
        /// searches directly.
        /// </summary>
        public override void OnSearch(string searchQuery)
        {
            var context = new SearchContext { Browser = this, SearchQuery = searchQuery };

            if (this.Content.CurrentFolder.Account == null)
            {
                // Only home folder entries that carry an Account are offered as search targets;
                // the dialog starts the search through the context's StartSearch.
                var sd = new SearchDialogViewModel(this.Content.HomeFolder.GetContent(false).Result.ToList()
                    .Where(_ => _.Account != null).ToList()) { OnStartSearch = context.StartSearch };
                this.Dialog.SubDialogOverlay.ShowDialog(sd.AsTitleDialog(true));
            }
            else
            {
                base.OnSearch(context.SearchQuery);
            }
        }

        /// <summary>
        /// The search is global when the current folder is missing or has no account: every account
        /// under home is searched and no folder name is passed. Otherwise only the current folder
        /// is searched and its name is passed on. Results go to ShowSearchResults.
        /// </summary>
        public override void OnAdvancedSearch()
        {
            var isGlobal = this.Content.CurrentFolder?.Account == null;
            List<BrowserItemViewModel> accounts;
            string currentFolderName;
            if (isGlobal)
            {
                accounts = this.Content.HomeFolder.GetContent(false).Result.ToList().Where(_ => _.Account != null).ToList();
                currentFolderName = null;
            }
            else
            {
                accounts = new List<BrowserItemViewModel>() { this.Content.CurrentFolder! };
                currentFolderName = this.Content.CurrentFolder.Name;
            }

            // For example, a home folder with no account entries yields an empty list, and the
            // method returns without showing the dialog.
            if (!accounts.Any())
                return;

            var vm2 = new AdvancedSearchDialogViewModel(accounts, isGlobal, currentFolderName, this.Search.SearchQuery)
            {
                OnStartSearch = this.ShowSearchResults
            };
            this.Dialog.SubDialogOverlay.ShowDialog(vm2.BuildUp());
        }

        /// <summary>
        /// The current folder's own entries come first, followed by a separator only when there is
        /// at least one of them; the fixed New, View, Sort, Refresh, Paste and Properties entries
        /// come after.
        /// </summary>
        protected override ICollectionView GetBrowserContextMenu()
        {
            var actions = new List<MenuItem>();

            var itemMenu = this.Content.CurrentFolder?.GetBrowserContextMenuItems().ToList() ?? new List<MenuItem>();
            if (itemMenu.Any())
            {
                actions.AddRange(itemMenu);
                actions.Add(MenuItemFactory.CreateSeparator());
            }

            var newMenu = MenuItemFactory.Create(Loc.Get("NewMenu"), icon: FlatIcon.Get("add"));
            newMenu.ItemsSource = this.GetNewMenuSubItems();
            actions.Add(newMenu);

            var viewMenu = MenuItemFactory.Create(Loc.Get("View"));
            viewMenu.ItemsSource = this.GetViewMenuSubItems();
            actions.Add(viewMenu);

            var sortMenu = MenuItemFactory.Create(Loc.Get("SortBy"), icon: FlatIcon.Get("sort_by"));
            sortMenu.ItemsSource = this.GetSortSubItems();
            actions.Add(sortMenu);

            actions.Add(MenuItemFactory.Create(Loc.Get("Refresh"), this.Navigation.RefreshCommand, FlatIcon.Get("refresh")));
            actions.Add(MenuItemFactory.Create(Loc.Get("Paste"), this.PasteCommand, FlatIcon.Get("paste")));
            actions.Add(MenuItemFactory.Create(Loc.Get("Properties"), this.ItemProperties.ShowPropertiesCommand));

            return CollectionViewSource.GetDefaultView(actions);
        }

        /// <summary>
        /// Toolbar buttons carry no command parameter, so copy, cut and delete act on the current
        /// selection. The current folder's own buttons are appended after the fixed set.
        /// </summary>
        protected override ICollectionView GetBrowserToolbarButtons()
        {
            var newMenu = MenuItemFactory.Create(Loc.Get("NewMenu"), icon: FlatIcon.Get("add"));
            newMenu.ToolTip = Loc.Get("Browser_New_Tooltip");
            newMenu.ItemsSource = this.GetNewMenuSubItems();

            var copyButton = MenuItemFactory.Create(null, this.CopyItemCommand, FlatIcon.Get("copy"));
            copyButton.ToolTip = Loc.Get("Copy");

            var cutButton = MenuItemFactory.Create(null, this.CutCommand, FlatIcon.Get("cut"));
            cutButton.ToolTip = Loc.Get("Cut");

            var pasteButton = MenuItemFactory.Create(null, this.PasteCommand, FlatIcon.Get("paste"));
            pasteButton.ToolTip = Loc.Get("Paste");

            var deleteButton = MenuItemFactory.Create(null, this.GetDeleteCommand(), FlatIcon.Get("delete"));
            deleteButton.ToolTip = Loc.Get("Delete");

            var list = new List<MenuItem>()
            {
                newMenu,
                MenuItemFactory.CreateSeparator(),
                cutButton,
                copyButton,
                pasteButton,
                MenuItemFactory.CreateSeparator(),
                deleteButton
            };

            if (this.Content.CurrentFolder != null)
                list.AddRange(this.Content.CurrentFolder.GetBrowserToolbarButtons(this));

            return CollectionViewSource.GetDefaultView(list);
        }

        /// <summary>
        /// Builds the menu for one item, and each entry passes that item as its parameter, so the
        /// commands act on it instead of the selection. isTreeViewItem drops the backup and
        /// Properties entries.
        /// </summary>
        protected override IEnumerable GetItemContextMenu(
            BrowserItemViewModel? item,
            bool isTreeViewItem = false)
        {
            // Carries the browser and the item into the extension callback passed to
            // AddExtensionMenuItems.
            var context = new ItemMenuContext { Browser = this, Item = item };
            var subMenu = new List<MenuItem>();

            // Folders get an Open submenu. Files get a single licensed Open entry only when
            // CanOpenItem accepts them, so other files have no Open entry.
            if (item.IsDirectory)
            {
                var openMenu = MenuItemFactory.Create(Loc.Get("Open"));
                openMenu.Items.Add(MenuItemFactory.Create(Loc.Get("OpenDefault"), this.OpenCommand,
                    FlatIcon.Get("folder_open"), item));

                // The new tab entry is offered only in main mode.
                if (Global.IsMainMode)
                    openMenu.Items.Add(MenuItemFactory.Create(Loc.Get("OpenNewTab"), this.OpenInNewTabCommand,
                        FlatIcon.Get("add_tab"), item));

                // This class's EnableSplitView returns false, so this entry stays out of the menus
                // built here.
                if (this.EnableSplitView)
                    openMenu.Items.Add(MenuItemFactory.Create(Loc.Get("OpenInSplitView"),
                        this.ShowInSplitViewCommand, FlatIcon.Get("split_view"), item));

                subMenu.Add(openMenu);
            }
            else if (CanOpenItem(item))
            {
                subMenu.Add(this.CreateLicensedMenuItem(Loc.Get("Open"), this.OpenItemCommand, IconColoring.ApplyColor("edit", "edit"),
                                     LicenseFeature.Core, item));
            }

            subMenu.Add(MenuItemFactory.Create(Loc.Get("Copy"), this.CopyItemCommand,
                FlatIcon.Get("copy"), item));

            subMenu.Add(MenuItemFactory.Create(Loc.Get("Cut"), this.CutCommand,
                FlatIcon.Get("cut"), item));

            subMenu.Add(MenuItemFactory.Create(Loc.Get("Rename"), this.GetRenameCommand(),
                FlatIcon.Get("rename"), item));

            subMenu.Add(MenuItemFactory.Create(Loc.Get("Delete"), this.GetDeleteCommand(),
                IconColoring.ApplyColor("delete", "delete_permanent"), item));

            // Backup is left out of tree view menus and out of search results folders.
            if (!isTreeViewItem && !this.Content.IsSearchResultsFolder)
            {
                subMenu.Add(this.CreateLicensedMenuItem(Loc.Get("SplitBackupCloud"), this.BackupCommand,
                                     IconColoring.ApplyColor("backup_project", "create_backup_project"),
                                     LicenseFeature.External_Backup, item));
            }

            // Extension items follow the built-in entries and come before Properties.
            AddExtensionMenuItems(subMenu, context.GetExtensionMenuItems);

            if (!isTreeViewItem)
            {
                subMenu.Add(MenuItemFactory.Create(Loc.Get("Properties"),
                    this.ItemProperties.ShowPropertiesCommand));
            }

            return subMenu;
        }

        /// <summary>
        /// Used when several items are selected. No entry carries a parameter, so every command
        /// works on the selection.
        /// </summary>
        protected override ICollectionView GetMultipleFilesContextMenu()
        {
            var subMenu = new List<MenuItem>();

            subMenu.Add(MenuItemFactory.Create(Loc.Get("Copy"), this.CopyItemCommand,
                FlatIcon.Get("copy")));

            subMenu.Add(MenuItemFactory.Create(Loc.Get("Cut"), this.CutCommand,
                FlatIcon.Get("cut")));

            // Rename maps to batch rename here, and it appears only when more than one item is
            // selected and every one of them can be renamed.
            if (this.Selection.Items.Count > 1 && this.Selection.Items.All(_ => _.CanBeRenamed))
                subMenu.Add(MenuItemFactory.Create(Loc.Get("Rename"), this.BatchRenameCommand,
                    FlatIcon.Get("rename")));

            subMenu.Add(MenuItemFactory.Create(Loc.Get("Delete"), this.GetDeleteCommand(),
                IconColoring.ApplyColor("delete", "delete_permanent")));

            // The separator is added unconditionally, before the optional backup entry.
            subMenu.Add(MenuItemFactory.CreateSeparator());

            var items = this.Selection.Items.ToList();

            if (items.Count > 0)
            {
                // Backup needs a non-empty selection made only of folders, outside search results.
                // Its parameter is null, so CreateBackup uses the selection.
                if (items.All(_ => _.IsDirectory) && !this.Content.IsSearchResultsFolder)
                    subMenu.Add(this.CreateLicensedMenuItem(Loc.Get("SplitBackupCloud"), this.BackupCommand,
                        IconColoring.ApplyColor("backup_project", "create_backup_project"),
                        LicenseFeature.External_Backup, null));
            }

            AddExtensionMenuItems(subMenu, this.GetExtensionMultipleFilesMenuItems);

            subMenu.Add(MenuItemFactory.Create(Loc.Get("Properties"), this.ItemProperties.ShowPropertiesCommand));

            return CollectionViewSource.GetDefaultView(subMenu);
        }

        /// <summary>
        /// The New menu has a single entry, shared by the context menu and the toolbar; its
        /// availability follows CanCreateDirectory.
        /// </summary>
        protected override IEnumerable GetNewMenuSubItems()
        {
            return new List<object>()
            {
                MenuItemFactory.Create(Loc.Get("CreateNewDirectory"), this.CreateDirectoryCommand,
                    FlatIcon.Get("new_directory"))
            };
        }

        /// <summary>
        /// Opens only files that CanOpenItem accepts; folders and other files are ignored here.
        /// </summary>
        public override void OnOpenFile(BrowserItemViewModel? item)
        {
            if (CanOpenItem(item))
                this.OpenItem(item);
        }

        private async void OpenItem(BrowserItemViewModel? item)
        {
            // Downloaded and shown by the app that views the file (the one that is default for it,
            // e.g. the PDF viewer, else AppsManager's associated app), through 020's
            // OpenFileDialogViewModel.
            var app = DalmeLio.Apps.AppsManager.Instance.GetAppsToOpenFile(item.File, DalmeLio.Apps.OpenType.ViewOrEdit).FirstOrDefault(a => a.IsDefault(item.File))
                      ?? DalmeLio.Apps.AppsManager.Instance.GetAssociatedApp(item.File);
            // When there is neither a default app nor an associated app, nothing is opened.
            if (app == null)
                return;

            OpenAppForItem(app, item);
        }

        /// <summary>
        /// True only for a non-null, non-directory item whose extension is .pdf in any letter case.
        /// For example, report.PDF passes, and a folder named x.pdf does not.
        /// </summary>
        private static bool CanOpenItem(BrowserItemViewModel? item)
        {
            return item != null && !item.IsDirectory && string.Equals(
                item.FileExtension, ".pdf", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Appends each extension's items in ExtensionsManager order. A null result adds nothing,
        /// and an extension that throws is skipped so that the others still contribute.
        /// </summary>
        private static void AddExtensionMenuItems(List<MenuItem>? menuItems,
            Func<BrowserBaseExtension, List<MenuItem>?> getItems)
        {
            foreach (BrowserBaseExtension extension in ExtensionsManager.Extensions)
            {
                try
                {
                    var m = getItems(extension);
                    if (m != null)
                        menuItems.AddRange(m);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// The requested file is opened before the base navigation runs.
        /// </summary>
        protected override void OnInitialNavigation()
        {
            if (this.fileToOpen != null)
                this.OnOpenFile(this.fileToOpen);

            base.OnInitialNavigation();
        }

        /// <summary>
        /// An explicit item replaces the selection for this check. Example: with three items
        /// selected and a menu opened on a fourth, only the fourth is tested. An empty set gives
        /// false.
        /// </summary>
        private bool CanCopy(BrowserItemViewModel? item)
        {
            List<BrowserItemViewModel> items = this.Selection.Items.ToList();
            if (item != null)
                items = new List<BrowserItemViewModel>() { item };
            if (items.Any())
                return items.All(_ => _.CanBeCopied);
            return false;
        }

        /// <summary>
        /// False when there is no current folder.
        /// </summary>
        private bool CanCreateDirectory()
        {
            return this.Content.CurrentFolder?.CanCreateSubFolder ?? false;
        }

        /// <summary>
        /// Cut is allowed only when every target item can be deleted; an explicit item replaces the
        /// selection, and an empty set gives false.
        /// </summary>
        private bool CanCut(BrowserItemViewModel? item)
        {
            List<BrowserItemViewModel> items = this.Selection.Items.ToList();
            if (item != null)
                items = new List<BrowserItemViewModel>() { item };
            if (items.Any())
                return items.All(_ => _.CanBeDeleted);
            return false;
        }

        /// <summary>
        /// Needs a current folder that accepts transfers, plus either items held by
        /// CopyPasteManager or an image on the clipboard; PasteItems chooses between the two.
        /// </summary>
        private bool CanPaste()
        {
            var currentFolder = this.Content.CurrentFolder;
            return currentFolder is { CanTransferInto: true } 
                && (CopyPasteManager.Instance.CanPaste || CopyPasteManager.Instance.HasClipboardImage);
        }

        private bool CanDelete(BrowserItemViewModel? item)
        {
            List<BrowserItemViewModel> items = this.Selection.Items.ToList();
            if (item != null)
                items = new List<BrowserItemViewModel>() { item };
            // Non-indexed files are always deletable. Every other item must allow deletion, and
            // an empty set gives false.
            if (items.Any())
                return items.All(_ => _.Type == StorageEntryType.NonIndexedFile || _.CanBeDeleted);
            return false;
        }

        /// <summary>
        /// With no item, the selected item is used. Non-indexed files can always be renamed;
        /// otherwise CanBeRenamed decides, and a missing item gives false.
        /// </summary>
        private bool CanRename(BrowserItemViewModel? item)
        {
            if (item == null)
                item = Selection.Item;
            if (item != null && item.Type == StorageEntryType.NonIndexedFile)
                return true;
            return item != null && item.CanBeRenamed;
        }

        /// <summary>
        /// Only the copied items lose their cut mark; cut marks on other items remain.
        /// </summary>
        private void CopyItems(BrowserItemViewModel? item)
        {
            List<BrowserItemViewModel> items = this.Selection.Items.ToList();
            if (item != null)
                items = new List<BrowserItemViewModel> { item };

            foreach (BrowserItemViewModel each in items)
                each.IsCut = false;

            // disable "cut" mode before copy
            CopyPasteManager.Instance.IsCutSelected = false;
            CopyPasteManager.Instance.AddObjects(items.ToList());
        }

        /// <summary>
        /// All items are deselected before the dialog opens so that the new folder can become the
        /// only selection.
        /// </summary>
        private async void CreateDirectory()
        {
            foreach (var i in this.Content.Items)
                i.IsSelected = false;
            var createFolderDialog = new CreateDirectoryViewModel(this.Content.CurrentFolder, this);
            await this.Dialog.SubDialogOverlay.ShowDialog(new TitledDialogViewModel(createFolderDialog, false));

            if (createFolderDialog.Result != null)
            {
                // The new folder is selected after a delay of 200. InvalidateRequerySuggested
                // makes WPF re-run CanExecute so that the commands reflect the new selection.
                this.SelectItemsWithDelay(createFolderDialog.Result, 200);
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Every item in the current folder loses its cut mark first, so only the items cut now are
        /// shown as cut.
        /// </summary>
        private void CutItems(BrowserItemViewModel? item)
        {
            var itemsClearCut = this.Content.Items;
            foreach (BrowserItemViewModel each in itemsClearCut)
                each.IsCut = false;

            List<BrowserItemViewModel> items = this.Selection.Items.ToList();
            if (item != null)
                items = new List<BrowserItemViewModel> { item };

            foreach (var each in items)
                each.IsCut = true;

            CopyPasteManager.Instance.IsCutSelected = true;
            CopyPasteManager.Instance.AddObjects(items);
        }

        /// <summary>
        /// Navigates to folderToOpen when it was given, else to the home folder, then attaches the
        /// key bindings and the tree view menu callback.
        /// </summary>
        protected override Task OnLoaded()
        {
            this.Navigation.Navigate(this.folderToOpen ?? this.Content.HomeFolder);
            this.RegisterInputBindings();

            this.Dialog.TreeView.ItemContextMenuCallback += this.GetTreeViewItemContextMenu;

            return base.OnLoaded();
        }

        /// <summary>
        /// Nodes without a browser item give null, root and cloud root nodes give an empty menu,
        /// and other nodes get the item menu in tree view mode, keeping only its MenuItem entries.
        /// </summary>
        private List<MenuItem>? GetTreeViewItemContextMenu(TreeViewItem treeViewItem)
        {
            var model = treeViewItem.DataContext as BrowserItemViewModel;
            if (model == null)
                return null;

            var type = model.Type;
            if (type == StorageEntryType.Root || type == StorageEntryType.CloudRoot)
                return new List<MenuItem>();

            return this.GetItemContextMenu(model, true).OfType<MenuItem>().ToList();
        }

        /// <summary>
        /// The keys are bound to the same command instances that the menus use, so the CanExecute
        /// predicates also govern the shortcuts.
        /// </summary>
        private void RegisterInputBindings()
        {
            this.Dialog.InputBindings.Add(new InputBinding(this.GetRenameCommand(), new KeyGesture(Key.F2)));
            this.Dialog.InputBindings.Add(new InputBinding(this.GetDeleteCommand(), new KeyGesture(Key.Delete)));
            this.Dialog.InputBindings.Add(new InputBinding(this.CopyItemCommand, new KeyGesture(Key.C, ModifierKeys.Control)));
            this.Dialog.InputBindings.Add(new InputBinding(this.PasteCommand, new KeyGesture(Key.V, ModifierKeys.Control)));
            this.Dialog.InputBindings.Add(new InputBinding(this.CutCommand, new KeyGesture(Key.X, ModifierKeys.Control)));
            this.Dialog.InputBindings.Add(new InputBinding(this.CreateDirectoryCommand, new KeyGesture(Key.N, ModifierKeys.Control | ModifierKeys.Shift)));
        }

        /// <summary>
        /// The tab hosts a new instance that starts at the given folder, with its own home folder
        /// and commands.
        /// </summary>
        private void OpenInNewTab(BrowserItemViewModel? item)
        {
            NeatView.Controls.TabsControl.TabsControlManager.Instance.Open(new CloudBrowserViewModel(item).BuildUp(), this, true);
        }

        /// <summary>
        /// Items held by CopyPasteManager are transferred into the current folder, with the
        /// manager's cut flag passed along. When it holds none, a clipboard image is pasted
        /// instead.
        /// </summary>
        private async void PasteItems()
        {
            var items = DalmeLio.Browser.Misc.CopyPasteManager.Instance.GetObjects();
            if (items.Any())
            {
                // CopyPasteManager is cleared before StartNew is called, and IsCutSelected is read
                // from it after clearing.
                DalmeLio.Browser.Misc.CopyPasteManager.Instance.Clear();
                this.TransferService.StartNew(items.Select(_ => _.Model).ToList(),
                    this.Content.CurrentFolder.Model, DalmeLio.Browser.Misc.CopyPasteManager.Instance.IsCutSelected, this);
            }
            else
                await this.PasteImageAsync();
        }

        /// <summary>
        /// Returns when the clipboard has no image. After the dialog, the chosen file path is
        /// turned into transfer items and sent to the current folder with the cut flag false, but
        /// only if the dialog was confirmed and the path is set.
        /// </summary>
        private async Task PasteImageAsync()
        {
            var imageSource = DalmeLio.Browser.Misc.ClipboardImageHelper.GetImage();
            if (imageSource == null) return;

            var pasteImageDialog = new PasteImageDialogViewModel(imageSource).BuildUp();
            await this.Dialog.SubDialogOverlay.ShowDialog(new TitledDialogViewModel(pasteImageDialog, true));
            // Focus returns to this browser after the dialog closes.
            MiscExtensions.FocusV1(this);

            if (pasteImageDialog.DialogResult && pasteImageDialog.ResultFilePath != null)
            {
                var transferItems = Utils.ConvertItemsFromFilePaths(new[] { pasteImageDialog.ResultFilePath });
                this.TransferService.StartNew(transferItems, this.Content.CurrentFolder.Model, false, this);
            }
        }

        /// <summary>
        /// Every target item must have CanBeAdvancedRenamed. Because All is true for an empty list,
        /// an empty selection also passes.
        /// </summary>
        private bool CanBackup(BrowserItemViewModel? item)
        {
            var items = this.Selection.Items.ToList();
            if (item != null)
                items = new List<BrowserItemViewModel>() { item };
            return items.All(_ => _.CanBeAdvancedRenamed);
        }

        /// <summary>
        /// Backup runs as a CreateBackupFromBrowser trigger pushed on TriggerService, carrying the
        /// items, this browser and the current folder; an explicit item replaces the selection.
        /// </summary>
        private void CreateBackup(BrowserItemViewModel? item)
        {
            var selectedItems = this.Selection.Items.ToList();
            if (item != null)
                selectedItems = new List<BrowserItemViewModel>() { item };

            this.TriggerService.Push(
                new CreateBackupFromBrowser(selectedItems, this, this.Content.CurrentFolder));
        }

        /// <summary>
        /// An explicit item replaces the selection. After a confirmed dialog,
        /// Content.OnCurrentFolderDeleted is called only when the passed item has the same ID as
        /// the current folder.
        /// </summary>
        private async void DeleteItems(BrowserItemViewModel? item)
        {
            var items = this.Selection.Items.ToList();
            if (item != null)
                items = new List<BrowserItemViewModel>() { item };

            var removeItemDialog = new RemoveItemsDialogViewModel(items, this).BuildUp();
            await this.Dialog.SubDialogOverlay.ShowDialog(removeItemDialog.AsTitleDialog(false));
            MiscExtensions.FocusV1(this);

            if (removeItemDialog.DialogResult)
                if (item?.ID == this.Content.CurrentFolder.ID)
                    this.Content.OnCurrentFolderDeleted(this.Content.CurrentFolder);
        }

        /// <summary>
        /// Without an item, the selected item is used; the dialog receives it together with the
        /// current folder and this browser.
        /// </summary>
        private async void RenameItem(BrowserItemViewModel? item)
        {
            if (item == null)
                item = Selection.Item;

            var renameDialog = new RenameItemViewModel(item, this.Content.CurrentFolder, this).BuildUp();
            await this.Dialog.SubDialogOverlay.ShowDialog(new TitledDialogViewModel(renameDialog, false));
        }

        /// <summary>
        /// Enabled only when more than one item is selected.
        /// </summary>
        private bool CanBatchRename()
        {
            if (this.Selection.Items.Count > 1)
                return this.Selection.Items.All(_ => _.CanBeCopied);
            return false;
        }

        /// <summary>
        /// The count is checked again, so a call made while one item or none is selected shows
        /// nothing.
        /// </summary>
        private async void BatchRename()
        {
            var selectedItems = this.Selection.Items.ToList();
            if (selectedItems.Count > 1)
            {
                var rVm = new BatchRenameDialogViewModel(selectedItems, this).BuildUp();
                await this.Dialog.SubDialogOverlay.ShowDialog(new TitledDialogViewModel(rVm, true));
                MiscExtensions.FocusV1(this);
            }
        }

        /// <summary>
        /// Flips IsSplitViewActive first. Turning split view on calls ShowInSplitView with no item,
        /// so the secondary browser starts at its home folder. Turning it off collapses the
        /// secondary column and the splitter, then closes the secondary browser and empties its
        /// container.
        /// </summary>
        private async void ToggleSplitView()
        {
            this.IsSplitViewActive = !this.IsSplitViewActive;

            if (this.IsSplitViewActive)
            {
                this.ShowInSplitView(null);
            }
            else
            {
                this.Dialog.SecondaryBrowserColumn.Width = new GridLength(0, GridUnitType.Star);
                this.Dialog.SplitViewSplitter.Width = 0;
                this.Dialog.SecondaryBrowserColumn.MinWidth = 0;

                // On OS builds below 22000 the split view column is collapsed as well, matching
                // the width of 6 that ShowInSplitView sets on the same builds.
                if (Environment.OSVersion.Version.Build < 22000)
                    this.Dialog.SplitViewColumn.Width = new GridLength(0);

                if (this.splitViewBrowser != null)
                {
                    await this.splitViewBrowser.CloseDialog(true);
                    this.Dialog.SplitViewContainer.Children.Clear();
                }
            }
        }

        /// <summary>
        /// Any existing secondary browser is closed first, and errors while closing are caught so
        /// that the new browser is still shown. The secondary column and the primary column both
        /// get one star of width, and the secondary side has a minimum width of 400.
        /// </summary>
        private async void ShowInSplitView(BrowserItemViewModel? item)
        {
            try
            {
                if (this.splitViewBrowser != null)
                {
                    await this.splitViewBrowser.CloseDialog(true);
                    this.Dialog.SplitViewContainer.Children.Clear();
                }
            }
            catch (Exception) { }

            // The secondary instance closes through this browser's toggle command, so closing it
            // turns split view off here.
            this.splitViewBrowser = new CloudBrowserViewModel(item)
            {
                IsSplitViewSecondaryBrowser = true,
                CloseSecondaryBrowserCommand = this.ToggleSplitViewCommand,
                SplitViewMainBrowser = this
            }.BuildUp();

            this.Dialog.SecondaryBrowserColumn.Width = new GridLength(1, GridUnitType.Star);
            this.Dialog.PrimaryBrowserColumn.Width = new GridLength(1, GridUnitType.Star);
            this.Dialog.SplitViewSplitter.Width = 5;
            this.Dialog.SecondaryBrowserColumn.MinWidth = 400;
            this.Dialog.SplitViewContainer.MinWidth = 400;

            if (Environment.OSVersion.Version.Build < 22000)
                this.Dialog.SplitViewColumn.Width = new GridLength(6);

            var container =
                new SubDialogOverlay { IsAnimationEnabled = false };

            // The browser is shown as a static dialog inside its own overlay without animation,
            // and that overlay is added to the split view container.
            container.ShowStaticDialog(this.splitViewBrowser, true);
            this.Dialog.SplitViewContainer.Children.Add(container);

            // Set here as well, so a split view opened from a menu, not the toggle, is recorded as
            // active and the next toggle closes it.
            this.IsSplitViewActive = true;
        }

        /// <summary>
        /// Called by the advanced search dialog with its criteria and the searched accounts; the
        /// results folder built from them is navigated to like any other folder.
        /// </summary>
        private void ShowSearchResults(
            SearchCriteria? criteria,
            List<BrowserItemViewModel> accounts)
        {
            var vm = new SearchResultsFolderViewModel(this, criteria, accounts).BuildUp();
            this.Navigation.Navigate(vm);
        }

        /// <summary>
        /// Passes this browser and null to each extension's multi-file menu hook, for use with
        /// AddExtensionMenuItems.
        /// </summary>
        private List<MenuItem> GetExtensionMultipleFilesMenuItems(
            BrowserBaseExtension extension)
        {
            return extension.GetMultipleFilesContextMenuItems(this, null);
        }

        private sealed partial class SearchContext
        {
            /// <summary>
            /// Carries the browser and the query for the StartSearch callback handed to the search
            /// dialog.
            /// </summary>
            public CloudBrowserViewModel Browser;
            public string SearchQuery;
        }

        private sealed partial class ItemMenuContext
        {
            /// <summary>
            /// Gives the per-item extension callback the browser and the item that the menu was
            /// built for.
            /// </summary>
            public CloudBrowserViewModel Browser;
            public BrowserItemViewModel Item;
        }
    }
}
