/*
 * Builds the cloud browser's right-click menus, toolbar buttons and "New" sub-menu, and handles
 * file creation, file opening and the tree-view properties view. Each menu is rebuilt on every
 * call from the current folder, the selection, the selection mode and the license features, so
 * nothing is cached between calls. Menu entries carry the command getter or command property they
 * are wired to, and per-item menus pass the clicked item as the command parameter. OnOpenFile
 * resolves a storage client, runs a file selector and then either hands the chosen files to
 * Content.OpenFiles or opens one file in the window. The private predicates near the end evaluate
 * either the current selection or one explicit item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Core.Base;
using DalmeLio.Dialogs;
using DalmeLio.Dialogs.Info;
using DalmeLio.Models.License;
using DalmeLio.Transfers.Core.Requests;
using NeatView.Controls;
using NeatView.Misc;
using BaseDialog = DalmeLio.Core.Dialogs.BaseDialog;
using DialogResult = DalmeLio.Core.Base.DialogResult;
using MenuItem = NeatView.Misc.MenuItem;
using DalmeLio.Core.Localization;

namespace DalmeLio.ViewModels.Browser
{
    public partial class CloudBrowserViewModel : BrowserViewModel
    {
        #region context menu

        /// <summary>
        /// Builds the menu for the empty area of the browser. It is returned as a default
        /// collection view over a fresh list, so each call yields a new snapshot.
        /// </summary>
        protected override ICollectionView GetBrowserContextMenu()
        {
            List<MenuItem> menu = new List<MenuItem>();

            // Items supplied by the current folder come first. A missing folder yields an empty
            // list, so no leading separator is added.
            List<MenuItem> extensionItems = Content.CurrentFolder?.GetBrowserContextMenuItems().ToList() ?? new List<MenuItem>();
            if (extensionItems.Any())
            {
                menu.AddRange(extensionItems);
                // This separator is added only when extension items exist, so the menu never
                // starts with a separator.
                menu.Add(MenuItemFactory.CreateSeparator());
            }

            MenuItem miNew = MenuItemFactory.Create(Loc.Get(LocKeys.Newtopic), icon: FlatIcon.Get(FlatIconKind.Plus));
            // The New entry reuses the same sub-items as the toolbar, so changes to
            // GetNewMenuSubItems show up in both places.
            miNew.ItemsSource = GetNewMenuSubItems();
            menu.Add(miNew);

            MenuItem miView = MenuItemFactory.Create(Loc.Get(LocKeys.Viewtopic));
            miView.ItemsSource = GetViewMenuSubItems();
            menu.Add(miView);

            MenuItem miSort = MenuItemFactory.Create(Loc.Get(LocKeys.Sorttopic), icon: FlatIcon.Get(FlatIconKind.SortStack));
            miSort.ItemsSource = GetSortSubItems();
            menu.Add(miSort);

            menu.Add(MenuItemFactory.Create(Loc.Get(LocKeys.Refresh), Navigation.RefreshCommand, FlatIcon.Get(FlatIconKind.Sync)));

            MenuItem miCopyPaste = MenuItemFactory.Create(Loc.Get(LocKeys.CopyFromX), GetGoHomeCommand(), FlatIcon.Get(FlatIconKind.Copy));
            // CanPaste is read once while the menu is built, so the paste entries reflect the
            // clipboard state at that moment.
            if (CopyPasteManager.Instance.CanPaste)
            {
                // Both paste entries go through CreateMenuItem together with a LicenseFeature
                // value and a null item, because this menu is not bound to any one entry.
                miCopyPaste.ExtraItems = new ObservableCollection<MenuItem>
                {
                    CreateMenuItem(Loc.Get(LocKeys.PasteFromLocal), GetDeleteItemsCommand(), ThemeHelper.TintedIcon(Img.SVG_COMPRESS, ThemeHelper.AccentColor()), LicenseFeature.WrappedFS, null),
                    CreateMenuItem(Loc.Get(LocKeys.PasteFromRemote), GetShareItemsCommand(), ThemeHelper.TintedIcon(Img.SVG_UP, ThemeHelper.ErrorColor()), LicenseFeature.PASTE_FROM_REMOTE, null)
                };
            }

            menu.Add(miCopyPaste);
            menu.Add(MenuItemFactory.Create(Loc.Get(LocKeys.Properties), ItemProperties.ShowPropertiesCommand));

            return CollectionViewSource.GetDefaultView(menu);
        }

        /// <summary>
        /// Builds the toolbar with a fixed order: New, then three item actions, then integrity
        /// check, then public link, with separators between the groups.
        /// </summary>
        protected override ICollectionView GetBrowserToolbarButtons()
        {
            MenuItem miNew = MenuItemFactory.Create(Loc.Get(LocKeys.Newtopic), icon: FlatIcon.Get(FlatIconKind.Plus));
            miNew.ToolTip = Loc.Get(LocKeys.New);
            miNew.ItemsSource = GetNewMenuSubItems();
            // These buttons have no text, only an icon and a localized tooltip. Each is wired to
            // the command returned by the getter shown.
            MenuItem miRename = MenuItemFactory.Create(icon: FlatIcon.Get(FlatIconKind.Rename), command: GetBookmarkCommand());
            miRename.ToolTip = Loc.Get(LocKeys.Rename);
            MenuItem miCopyUrl = MenuItemFactory.Create(icon: FlatIcon.Get(FlatIconKind.Link), command: GetNewFileCommand());
            miCopyUrl.ToolTip = Loc.Get(LocKeys.CopyUrl);
            MenuItem miCopy = MenuItemFactory.Create(icon: FlatIcon.Get(FlatIconKind.Copy), command: GetGoHomeCommand());
            miCopy.ToolTip = Loc.Get(LocKeys.CopyFromX);
            MenuItem miCheckIntegrity = MenuItemFactory.Create(icon: FlatIcon.Get(Img.SVG_HASH), command: GetOpenCommand());
            miCheckIntegrity.ToolTip = Loc.Get(LocKeys.CheckFileIntegrity);
            MenuItem miCreatePublicLink = MenuItemFactory.Create(icon: FlatIcon.Get(Img.SVG_LINK), command: GetSortCommand());
            miCreatePublicLink.ToolTip = Loc.Get(LocKeys.CreatePublicLink);

            List<MenuItem> mb = new List<MenuItem>
            {
                miNew,
                MenuItemFactory.CreateSeparator(),
                miRename,
                miCopyUrl,
                miCopy,
                MenuItemFactory.CreateSeparator(),
                miCheckIntegrity,
                MenuItemFactory.CreateSeparator(),
                miCreatePublicLink
            };
            // Folder-specific buttons are appended after the fixed set and receive this view
            // model. With no current folder the toolbar holds only the fixed set.
            if (Content.CurrentFolder != null)
            {
                mb.AddRange(Content.CurrentFolder.GetBrowserToolbarButtons(this));
            }

            return CollectionViewSource.GetDefaultView(mb);
        }

        /// <summary>
        /// Builds the menu for one clicked item. A null item yields an empty sequence. The
        /// isTreeViewItem flag drops list-only entries and switches the Properties command to the
        /// tree variant.
        /// </summary>
        protected override IEnumerable GetItemContextMenu(BrowserItemViewModel item, bool isTreeViewItem = false)
        {
            if (item == null) return Enumerable.Empty<MenuItem>();

            List<MenuItem> menu = new List<MenuItem>();

            MenuItem miCopyUrl = MenuItemFactory.Create(Loc.Get(LocKeys.CopyUrl), GetNewFileCommand(), FlatIcon.Get(FlatIconKind.Link), paramx: item);
            MenuItem miRename2 = MenuItemFactory.Create(Loc.Get(LocKeys.Rename), GetBookmarkCommand(), FlatIcon.Get(FlatIconKind.Rename), paramx: item);
            MenuItem miDelete2 = MenuItemFactory.Create(Loc.Get(LocKeys.Delete), GetPropertiesCommand(), FlatIcon.Get(FlatIconKind.Delete), paramx: item);
            MenuItem miSubmitHashes2 = MenuItemFactory.Create(Loc.Get(LocKeys.CheckFileIntegrity), GetOpenCommand(), ThemeHelper.TintedIcon(Img.SVG_HASH, ThemeHelper.PrimaryText()), paramx: item);

            // The four quick actions go into one combined MenuItem rather than four separate rows.
            // Each carries the item as its parameter.
            menu.Add(new MenuItem { CombinedItems = new List<MenuItem> { miCopyUrl, miRename2, miDelete2, miSubmitHashes2 }, IsCombined = true });
            menu.Add(MenuItemFactory.CreateSeparator());

            // Directories get an Open sub-menu and favorite toggling. Files get Open and Show
            // Hashes, but only when no selection mode is active.
            if (item.IsDirectory)
            {
                MenuItem miMenu = MenuItemFactory.Create(Loc.Get(LocKeys.OpenX));
                miMenu.Items.Add(MenuItemFactory.Create(Loc.Get(LocKeys.Open), OpenCommand, FlatIcon.Get(FlatIconKind.FolderOpen), paramx: item));
                // New-tab opening is offered only in main mode, and split-view opening only when
                // EnableSplitView is set.
                if (Core.Base.Global.IsMainMode)
                {
                    miMenu.Items.Add(MenuItemFactory.Create(Loc.Get(LocKeys.OpenInNewTab), OpenInNewTabCommand, FlatIcon.Get(FlatIconKind.AddIframe), paramx: item));
                }
                if (EnableSplitView)
                {
                    miMenu.Items.Add(MenuItemFactory.Create(Loc.Get(LocKeys.OpenInSplitView), ShowInSplitViewCommand, FlatIcon.Get(FlatIconKind.FolderPlus), paramx: item));
                }
                menu.Add(miMenu);

                if (item.Type == StorageEntryType.Directory && !Window.PreventAddingToFavorites)
                {
                    // The favorites lookup's task result is read synchronously, so the entry shows
                    // Remove when the folder is already a favorite and Add otherwise.
                    if (FavoritesService.IsAddedToFavorites(item.Model).Result)
                    {
                        menu.Add(MenuItemFactory.Create(Loc.Get(LocKeys.RemoveFromFavorites), GetPasteCommand(), ThemeHelper.TintedIcon(Img.SVG_STAR2, ThemeHelper.HoverColor()), paramx: item));
                    }
                    else
                    {
                        menu.Add(MenuItemFactory.Create(Loc.Get(LocKeys.AddToFavorites), GetViewCommand(), ThemeHelper.TintedIcon(Img.SVG_STAR1, ThemeHelper.HoverColor()), paramx: item));
                    }
                }
            }
            else if (ItemSelectionMode == ItemSelectionMode.None)
            {
                menu.Add(MenuItemFactory.Create(Loc.Get(LocKeys.OpenX), OpenCommand, paramx: item));
                // Show Hashes is hidden for any extension found in excludedExtensions.
                if (!excludedExtensions.Contains(item.FileExtension))
                {
                    menu.Add(MenuItemFactory.Create(Loc.Get(LocKeys.ShowHashes), GetNavigateCommand(), paramx: item));
                }
            }

            // Each extension adds its own entries for this item. An exception from one extension
            // is caught and discarded, so the rest of the menu still builds.
            foreach (BrowserBaseExtension extension in ExtensionsManager.Extensions)
            {
                try
                {
                    menu.AddRange(extension.GetSingleFileContextMenuItems(this, item));
                }
                catch (Exception)
                {
                }
            }

            if (IsShareableAsLink(item))
            {
                menu.Add(MenuItemFactory.Create(Loc.Get(LocKeys.CreatePublicLink), GetSortCommand(), ThemeHelper.TintedIcon(Img.SVG_LINK, ThemeHelper.SecondaryText()), paramx: item));
            }

            if (CanShareAllItems(item))
            {
                menu.Add(MenuItemFactory.Create(Loc.Get(LocKeys.SendTo), GetCutCommand(), ThemeHelper.TintedIcon(Img.SVG_MOVE, ThemeHelper.SecondaryText()), paramx: item));
            }

            // Remove-from-shared appears only while browsing the folder whose ID equals
            // ApiProvider.SHARED_API_ID. A null account or a null API from GetApi makes the ??
            // false condition skip it.
            if (Content.CurrentFolder?.ID == ApiProvider.SHARED_API_ID)
            {
                if (item.Account != null && (ApiProvider.GetApi(item.Account)?.SupportsRemoveFromShared ?? false))
                {
                    menu.Add(MenuItemFactory.Create(Loc.Get(LocKeys.RemoveFromShared), GetSelectAllCommand(), ThemeHelper.TintedIcon(Img.SVG_LINK, ThemeHelper.PrimaryText()), paramx: item));
                }
            }

            // Zip and the per-file sub-menu are offered only in the list view outside search
            // results. Zip is withheld for items whose extension is exactly ".exe".
            if (!isTreeViewItem && !Content.IsSearchResultsFolder)
            {
                if (item.FileExtension != ".exe")
                {
                    menu.Add(CreateMenuItem(Loc.Get(LocKeys.Zip), GetRenameCommand(), ThemeHelper.TintedIcon(Img.SVG_COMPRESS, ThemeHelper.AccentColor()), LicenseFeature.WrappedFS, item));
                }

                if (item.Type == StorageEntryType.File)
                {
                    // BuildItemContextMenu may return null, in which case no sub-menu is added.
                    MenuItem miItemMenu = BuildItemContextMenu(item);
                    if (miItemMenu != null)
                    {
                        menu.Add(miItemMenu);
                    }
                }
            }

            // The CreateFromRemote sub-menu is created lazily by whichever of the next three
            // blocks runs first, and added only if one of them ran. For example, a tree-view item
            // skips the first block, the second creates the menu with only ToHttpLink, and a
            // folder may then add PDF. A list item inside search results skips the first two
            // blocks, so only a folder can produce the sub-menu, via the PDF entry.
            MenuItem menuSendFromRemote = null;
            if (!isTreeViewItem && !Content.IsSearchResultsFolder)
            {
                menuSendFromRemote = MenuItemFactory.Create(Loc.Get(LocKeys.CreateFromRemote));
                menuSendFromRemote.Items.Add(CreateMenuItem(Loc.Get(LocKeys.ToWebsite), GetOpenWithCommand(), ThemeHelper.TintedIcon(Img.SVG_UPLOAD, ThemeHelper.SelectionColor()), LicenseFeature.SEND_FROM_REMOTE, item));
                menuSendFromRemote.Items.Add(CreateMenuItem(Loc.Get(LocKeys.ToFileCloud), GetEmptyTrashCommand(), ThemeHelper.TintedIcon(Img.SVG_X, ThemeHelper.SecondaryText()), LicenseFeature.SFTP_SEND_FROM_REMOTE, item));
            }

            if (isTreeViewItem || !Content.IsSearchResultsFolder)
            {
                if (menuSendFromRemote == null)
                {
                    menuSendFromRemote = MenuItemFactory.Create(Loc.Get(LocKeys.CreateFromRemote));
                }

                menuSendFromRemote.Items.Add(MenuItemFactory.Create(Loc.Get(LocKeys.ToHttpLink), GetRestoreCommand(), FlatIcon.Get(FlatIconKind.Link), paramx: item));
            }
            
            // Download as PDF for folders
            if (item.IsDirectory && item.Account?.ID != 1000 && Global.IsMainMode)
            {
                if (menuSendFromRemote == null)
                {
                    menuSendFromRemote = MenuItemFactory.Create(Loc.Get(LocKeys.CreateFromRemote));
                }
                // The PDF entry uses a bitmap icon loaded from a relative pack resource, unlike
                // the themed vector icons elsewhere.
                menuSendFromRemote.Items.Add(MenuItemFactory.Create(Loc.Get(LocKeys.DownloadAsPDF), GetContextCommand(), new Image() { Source = new BitmapImage(new Uri("/Assets/Icons/Image/PDFind.ico", UriKind.Relative)) }, paramx: item));
            }

            if (menuSendFromRemote != null)
            {
                menu.Add(menuSendFromRemote);
            }
            // In the list the shared properties command is used. In the tree a DelegateCommand
            // runs PublicShowItemPropertiesOnTree, which works from the selection instead of a
            // parameter.
            menu.Add(MenuItemFactory.Create(Loc.Get(LocKeys.Properties), !isTreeViewItem ? ItemProperties.ShowPropertiesCommand : new DelegateCommand(PublicShowItemPropertiesOnTree)));

            return menu;
        }

        /// <summary>
        /// Builds the menu for a multi-item selection. Entries here carry no parameter, so their
        /// commands must read the selection themselves.
        /// </summary>
        protected override ICollectionView GetMultipleFilesContextMenu()
        {
            List<MenuItem> menu = new List<MenuItem>();

            MenuItem miCopyUrl = MenuItemFactory.Create(Loc.Get(LocKeys.CopyUrl), GetNewFileCommand(), FlatIcon.Get(FlatIconKind.Link));
            MenuItem miRename = MenuItemFactory.Create(Loc.Get(LocKeys.Rename), GetBookmarkCommand(), FlatIcon.Get(FlatIconKind.Rename));
            
            List<MenuItem> combinedMenu = new List<MenuItem> { miCopyUrl, miRename };
            
            // Delete joins the combined row only when more than one item is selected and none is a
            // directory.
            if (Selection.Items.Count > 1)
            {
                if (Selection.Items.All(x => !x.IsDirectory))
                {
                    MenuItem miDelete = MenuItemFactory.Create(Loc.Get(LocKeys.Delete), GetGoUpCommand(), FlatIcon.Get(FlatIconKind.Delete));
                    combinedMenu.Add(miDelete);
                }
            }
            combinedMenu.Add(MenuItemFactory.Create(Loc.Get(LocKeys.CheckFileIntegrity), GetOpenCommand(), ThemeHelper.TintedIcon(Img.SVG_HASH, ThemeHelper.PrimaryText())));

            MenuItem combinedMenuItem = new MenuItem { CombinedItems = combinedMenu, IsCombined = true };
            menu.Add(combinedMenuItem);
            menu.Add(MenuItemFactory.CreateSeparator());

            // Extensions
            foreach (BrowserBaseExtension extension in ExtensionsManager.Extensions)
            {
                try
                {
                    // Extensions get null instead of an item for the multi-file menu. Their
                    // failures are swallowed as in the single-item menu.
                    menu.AddRange(extension.GetMultipleFilesContextMenuItems(this, null));
                }
                catch (Exception)
                {
                }
            }

            List<BrowserItemViewModel> items = Selection.Items.ToList();

            // The Count check matters because All on an empty list returns true. Without it, an
            // empty selection would get SendTo.
            if (items.Count > 0)
            {
                if (items.All(IsShareableAsLink))
                {
                    menu.Add(MenuItemFactory.Create(Loc.Get(LocKeys.SendTo), GetCutCommand(), ThemeHelper.TintedIcon(Img.SVG_MOVE, ThemeHelper.SecondaryText())));
                }
            }

            if (ItemSelectionMode == ItemSelectionMode.None)
            {
                // This check has no count guard, so an empty selection with no selection mode
                // still satisfies All and gets these file entries.
                if (items.All(i => i.Type == StorageEntryType.File))
                {
                    menu.Add(MenuItemFactory.Create(Loc.Get(LocKeys.NewFile), GetRefreshCommand(), ThemeHelper.TintedIcon(FlatIconKind.NewFile, ThemeHelper.SecondaryText())));

                    if (!Content.IsSearchResultsFolder)
                    {
                        menu.Add(CreateMenuItem(Loc.Get(LocKeys.Zip), GetRenameCommand(), ThemeHelper.TintedIcon(Img.SVG_COMPRESS, ThemeHelper.AccentColor()), LicenseFeature.WrappedFS, null));
                        // BuildItemContextMenu is called with null to mean the whole selection. A
                        // null result adds nothing.
                        MenuItem miItemsMenu = BuildItemContextMenu(null);
                        if (miItemsMenu != null)
                        {
                            menu.Add(miItemsMenu);
                        }
                        // Unlike the single-item menu, this CreateFromRemote sub-menu holds only
                        // the two licensed entries and is always added when reached.
                        MenuItem menu1 = MenuItemFactory.Create(Loc.Get(LocKeys.CreateFromRemote));
                        menu1.Items.Add(CreateMenuItem(Loc.Get(LocKeys.ToWebsite), GetOpenWithCommand(), ThemeHelper.TintedIcon(Img.SVG_UPLOAD, ThemeHelper.SelectionColor()), LicenseFeature.SEND_FROM_REMOTE, null));
                        menu1.Items.Add(CreateMenuItem(Loc.Get(LocKeys.ToFileCloud), GetEmptyTrashCommand(), ThemeHelper.TintedIcon(Img.SVG_X, ThemeHelper.SecondaryText()), LicenseFeature.SFTP_SEND_FROM_REMOTE, null));
                        menu.Add(menu1);
                    }
                }
            }

            menu.Add(MenuItemFactory.Create(Loc.Get(LocKeys.Properties), ItemProperties.ShowPropertiesCommand));

            return CollectionViewSource.GetDefaultView(menu);
        }

        /// <summary>
        /// Returns plain objects so separators and items can share one list. Any active selection
        /// mode cuts the list down to New Folder alone.
        /// </summary>
        protected override IEnumerable GetNewMenuSubItems()
        {
            List<object> list = new List<object>
            {
                MenuItemFactory.Create(Loc.Get(LocKeys.NewFolder), CreateDirectoryCommand, FlatIcon.Get(FlatIconKind.NewFolder))
            };
            if (ItemSelectionMode != ItemSelectionMode.None)
            {
                return list;
            }
            list.Add(MenuItemFactory.CreateSeparator());
            list.Add(MenuItemFactory.Create(Loc.Get(LocKeys.NewFile), GetBackCommand(), FlatIcon.Get(FlatIconKind.NewFile)));
            BrowserItemViewModel currentFolder = Content.CurrentFolder;
            // Upload File is shown when there is no current folder, and hidden only when the
            // folder's account ID is 1000. A null account still shows it.
            if (currentFolder == null || currentFolder.Account?.ID != 1000)
            {
                list.Add(MenuItemFactory.Create(Loc.Get(LocKeys.UploadFile), GetFallbackCommand(), FlatIcon.Get(FlatIconKind.Upload)));
            }
            list.Add(MenuItemFactory.Create(Loc.Get(LocKeys.UploadFolder), GetForwardCommand(), FlatIcon.Get(FlatIconKind.Folder)));
            list.Add(MenuItemFactory.CreateSeparator());

            // The four document types share GetSearchCommand and differ only in icon, colour key
            // and the trailing string passed to MenuItemFactory.Create.
            FlatIcon i1 = FlatIcon.Get(FlatIconKind.Spreadsheet);
            i1.Color = IconColors.GetColor("spreadsheet");
            list.Add(MenuItemFactory.Create(Loc.Get(LocKeys.Spreadsheet), GetSearchCommand(), i1, "xlsx"));

            FlatIcon i2 = FlatIcon.Get(FlatIconKind.Text);
            i2.Color = IconColors.GetColor("text");
            list.Add(MenuItemFactory.Create(Loc.Get(LocKeys.DalmeLioText), GetSearchCommand(), i2, "fteditor"));

            FlatIcon i3 = FlatIcon.Get(FlatIconKind.Markdown);
            i3.Color = IconColors.GetColor("markdown");
            list.Add(MenuItemFactory.Create(Loc.Get(LocKeys.Markdown), GetSearchCommand(), i3, "md"));

            FlatIcon i4 = FlatIcon.Get(FlatIconKind.Diagram);
            i4.Color = IconColors.GetColor("diagram");
            list.Add(MenuItemFactory.Create(Loc.Get(LocKeys.Diagram), GetSearchCommand(), i4, "diag"));

            return list;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Asks for a name and location and creates the file only when the dialog returns OK. It is
        /// async void, so callers cannot await it or catch its errors.
        /// </summary>
        public async void CreateFile()
        {
            WordInputViewModel content = WordInputViewModel.GetDialogContent(Loc.Get(LocKeys.NewFile));
            DialogResult result = CloudTransferring.ShowDialog(content);
            if (result == DialogResult.OK)
            {
                // The dialog's Text and Word are joined with Path.Combine, for example "docs" and
                // "a.md" become "docs\a.md". AddFile is awaited first so the entry exists before
                // the selection moves to the same combined path.
                await Content.AddFile(Path.Combine(content.Text, content.Word), CancellationToken.None);
                ChangeSelection(path: Path.Combine(content.Text, content.Word), wait: true);
            }
        }

        /// <summary>
        /// In any selection mode the base handler runs instead. Otherwise the method opens a
        /// client, shows the cloud file selector, records the current folder as recent and then
        /// dispatches the chosen files.
        /// </summary>
        public override async void OnOpenFile(BrowserItemViewModel item)
        {
            if (ItemSelectionMode != ItemSelectionMode.None)
            {
                base.OnOpenFile(item);
                return;
            }
            IStorageClient client;
            try
            {
                // When the current folder's ID is "999" the client comes from the root. Otherwise
                // it comes from the item, or from the current folder when the item is null. A null
                // client ends the method quietly.
                client = (Content.CurrentFolder?.ID == "999") ? (await Content.OpenRoot().OpenClient())?.client : (await (item ?? Content.OpenCurrentFolder()).OpenClient())?.client;
                if (client == null)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // Errors from opening the client are shown with the full exception text and the
                // innermost message, then the method returns.
                BaseDialog.ShowError(AllRes.OperationFailed, ex.ToString(), ex.UnwrapAll().Message);
                return;
            }
            string allowedExtensions = Content.CurrentFolder?.AllowedExtensions ?? null;
            // The selector key combines the client key with the allowed extensions. For key "abc"
            // and ".txt" it is "CloudFileSelector_abc_.txt", and with no extensions it is
            // "CloudFileSelector_abc_".
            string openFileKey = "CloudFileSelector_" + client.UniqueKey + "_" + ((!string.IsNullOrEmpty(allowedExtensions)) ? allowedExtensions : "");
            bool canCreateFile = Content.CurrentFolder?.CanCreateFile ?? false;
            // The count argument is 1 in open/save mode and QueryViewModel.MAX_COUNT otherwise.
            // Every recent folder is offered under this client's display name and key.
            List<BrowserItemViewModel> files2 = await FileSelection.SelectFiles(openFileKey, "Url", allowedExtensions, !IsOpenSaveMode && !canCreateFile, (ItemSelectionMode == ItemSelectionMode.Folder), (IsOpenSaveMode ? 1 : QueryViewModel.MAX_COUNT), (from x in MainWindowViewModel.RecentFolders.Folders
                                                                                                                                                                                                                    select new RecentFolder(client.DisplayName, client.UniqueKey, x)).ToList());
            // Scanning from the end, the first entry whose real path equals the current path is
            // removed, with both sides trimmed of slashes, and the loop stops. For example,
            // "/docs/" and "docs" match, and at most one entry is dropped.
            for (int i = files2.Count - 1; i >= 0; i--)
            {
                if (client.GetRealPath(files2[i].Path).Trim('/') == Navigation.CurrentPath.Trim('/'))
                {
                    files2.RemoveAt(i);
                    break;
                }
            }
            // The current folder is recorded as recent whether or not anything was selected.
            MainWindowViewModel.RecentFolders.Add(Id, client.UniqueKey, client.GetRealPath(Navigation.CurrentPath), null);
            if (files2.Any())
            {
                if (OnFileSelected != null)
                {
                    // With a subscriber, the first file is selected, the waiting indicator starts,
                    // and at most QueryViewModel.MAX_COUNT files are opened. Three files with a
                    // larger limit open all three.
                    ChangeSelection(path: files2.First().Path);
                    WaitingModel.Instance.IsWaiting = true;
                    WaitingModel.Instance.StartTimer(1000);
                    List<BrowserItemViewModel> files = files2;
                    Notify(Content.OpenFiles(files.GetRange(0, Math.Min(QueryViewModel.MAX_COUNT, files.Count)), CancellationToken.None));
                }
                else if (ItemSelectionMode == ItemSelectionMode.File)
                {
                    // Without a subscriber, only File selection mode opens anything, and only the
                    // first file, labelled with the client display name.
                    Window.OpenFile(client.DisplayName + ": " + client.GetRealPath(files2.First().Path));
                }
            }
        }

        protected override void OnInitialNavigation()
        {
            if (initialFile != null)
            {
                // OnOpenFile is async void, so the base navigation starts without waiting for the
                // file to finish opening.
                OnOpenFile(initialFile);
            }
            base.OnInitialNavigation();
        }
        #endregion

        #region private methods

        async void PublicShowItemPropertiesOnTree()
        {
            // Selection.If gates on exactly one selected item, and the properties shown are for
            // that item's Parent. Any other selection count does nothing.
            BrowserItemViewModel item = Selection.If(x => x.Items.Count == 1)?.Items.Single().Parent;
            if (item != null)
            {
                // The API is created up front so its account can label the properties dialog. The
                // file info itself is fetched through UsingApi under the "GetRemoteFileInfo"
                // label.
                var api = base.Window.CreateApi();
                await base.Window.UsingApi(async delegate (IStorageApi storageApi)
                {
                    return await storageApi.GetFileInfo(await item.GetPath(), CancellationToken.None);
                }, "GetRemoteFileInfo").IfNotNullAsync(delegate (StorageEntry x)
                {
                    // This runs only when the lookup returns a non-null entry, and it tells the
                    // dialog whether the parent is a file.
                    ItemProperties.Show(item.Type == StorageEntryType.File, new AccountBase(api.Account), x);
                });
            }
        }

        /// <summary>
        /// An explicit item replaces the selection. The result is true only for a non-empty list
        /// containing no directories and no ".exe" files.
        /// </summary>
        private bool CanOperateOnItems(BrowserItemViewModel a)
        {
            List<BrowserItemViewModel> list = Selection.Items.ToList();
            if (a != null)
            {
                list = new List<BrowserItemViewModel> { a };
            }
            if (list.Any())
            {
                return list.All(delegate (BrowserItemViewModel x)
                {
                    if (x.IsDirectory)
                    {
                        return false;
                    }
                    string fileExtension = x.FileExtension;
                    string[] item = new string[1]
                    {
                            ".exe"
                    };
                    return !item.Contains(fileExtension);
                });
            }
            return false;
        }

        private bool CanCreateFolderHere()
        {
            // A null current folder yields false.
            return Content.CurrentFolder?.CanCreateSubFolder ?? false;
        }

        /// <summary>
        /// An explicit item replaces the selection. The result is true only for a non-empty list in
        /// which every entry is not flagged deleted and has a DummyAccount account.
        /// </summary>
        private bool CanDeleteSelection(BrowserItemViewModel a)
        {
            List<BrowserItemViewModel> list = Selection.Items.ToList();
            if (a != null)
            {
                list = new List<BrowserItemViewModel> { a };
            }
            if (list.Any())
            {
                return list.All(delegate (BrowserItemViewModel x)
                {
                    if (!x.IsDeleted)
                    {
                        return x.Account is DummyAccount;
                    }
                    return false;
                });
            }
            return false;
        }
        #endregion
    }
}
