/*
 * Decides, for the cloud browser, which item commands are enabled, and carries out clipboard
 * marking, tab opening and favorites changes. Most checks take an optional item and otherwise fall
 * back to the current selection. Copy and cut mark items through IsCut and hand the list to the
 * shared CopyPasteManager, which the paste checks read back. Context menus for the file list and
 * the tree view are built from the same item rules, and the tree callback is attached when the
 * view loads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Hotkeys;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Models.License;
using NeatView.Misc;
using NeatView.Controls.TabsControl;
using MenuItem = NeatView.Misc.MenuItem;

namespace DalmeLio.ViewModels.Browser
{
    public partial class CloudBrowserViewModel : BrowserViewModel
    {
        private bool CanPasteHere()
        {
            // Pasting needs a current folder that accepts transfers, plus either copied objects or
            // an image on the clipboard.
            BrowserItemViewModel currentFolder = Content.CurrentFolder;
            return currentFolder != null && currentFolder.CanTransferInto && (CopyPasteManager.Instance.CanPaste || CopyPasteManager.Instance.HasClipboardImage);
        }

        private bool CanCopySelection(BrowserItemViewModel item)
        {
            // A non-null item argument replaces the whole selection, so a single right-clicked
            // item is checked alone.
            List<BrowserItemViewModel> items1 = Selection.Items.ToList();

            if (item != null)
                items1 = new List<BrowserItemViewModel> { item };

            if (items1.Any(ftpItemViewModel => ftpItemViewModel.BackupSyncColumn == "index"))
            {
                return items1.All(ftpItemViewModel => ftpItemViewModel.BackupSyncColumn == "shadow");
            }

            // With no items this returns false; otherwise every item's copy column must equal
            // "index".
            if (items1.Any())
            {
                return items1.All(ftpItemViewModel =>
                {
                    return ftpItemViewModel.BackupCopyColumn == "index";
                });
            }

            return false;
        }

        private bool CanRenameItem(BrowserItemViewModel item)
        {
            BrowserItemViewModel item1 = Selection.Item;

            // SFTP links may always be renamed, even when CanBeRenamed is false.
            if ((item ?? item1)?.Type == StorageEntryType.SFTP_Link)
                return true;

            return (item ?? item1) != null && (item ?? item1).CanBeRenamed;
        }

        private bool CanShareItem(BrowserItemViewModel item)
        {
            BrowserItemViewModel item1 = Selection.Item;

            return IsShareableAsLink(item ?? item1);
        }

        private static bool IsShareableAsLink(BrowserItemViewModel item)
        {
            if (item == null || !item.CanBeSharedAsLink)
                return false;

            // A folder is refused only when the account's API explicitly reports false; a missing
            // API gives null, which is not false, so the folder stays shareable.
            if (item.IsDirectory && item.Account != null &&
                ApiProvider.GetApi(item.Account)?.ShareByLinkSupportsFolders == false)
                return false;

            return true;
        }

        private bool CanRemoveItems(BrowserItemViewModel item)
        {
            List<BrowserItemViewModel> items1 = Selection.Items.ToList();

            if (item != null)
                items1 = new List<BrowserItemViewModel> { item };

            if (items1.Any())
            {
                // SFTP links count as removable even when CanBeDeleted is false; an empty list
                // gives false.
                return items1.All(i => i.Type == StorageEntryType.SFTP_Link || i.CanBeDeleted);
            }

            return false;
        }

        private bool CanOpenItems(BrowserItemViewModel item)
        {
            List<BrowserItemViewModel> items1 = Selection.Resolve(item);

            // Any() is checked first because All() on an empty list would return true and enable
            // the command.
            if (items1.Any())
            {
                return items1.All(i => i.CanBeEdited);
            }

            return false;
        }

        private bool CanCutItems(BrowserItemViewModel item)
        {
            List<BrowserItemViewModel> items1 = Selection.Resolve(item);

            if (items1.Any())
            {
                return items1.All(i => i.CanBeDeleted);
            }

            return false;
        }

        private MenuItem BuildItemContextMenu(BrowserItemViewModel item)
        {
            List<BrowserItemViewModel> items1 = Selection.Resolve(item);

            // No menu is built when the list is empty or any item has no account.
            if (items1.Any() && !items1.Any(ftpItemViewModel => ftpItemViewModel.Account == null))
            {
                // When every item is marked "shadow", the submenu offers download and upload
                // instead of copy and move; the item is passed as the command parameter.
                if (items1.All(ftpItemViewModel => ftpItemViewModel.BackupCopyColumn == "shadow"))
                {
                    var backupSyncMenu = MenuItemFactory.Create(Loc.Get(StringTable.Lookup(-1905627493)), null, ThemeHelper.TintedIcon(StringTable.Lookup(-1905618762), ThemeHelper.ErrorColor()));
                    backupSyncMenu.Items.Add(MenuItemFactory.Create(Loc.Get(StringTable.Lookup(-1905627463)), GetDownloadCommand(), ThemeHelper.TintedIcon(StringTable.Lookup(-1905618762), ThemeHelper.ErrorColor()), item));
                    backupSyncMenu.Items.Add(MenuItemFactory.Create(Loc.Get(StringTable.Lookup(-1905627562)), GetUploadCommand(), ThemeHelper.TintedIcon(StringTable.Lookup(-1905618762), ThemeHelper.ErrorColor()), item));
                    return backupSyncMenu;
                }

                var menu = MenuItemFactory.Create(Loc.Get(StringTable.Lookup(-1905627531)), null, ThemeHelper.TintedIcon(StringTable.Lookup(-1905618762), ThemeHelper.ErrorColor()));
                // CreateMenuItem also takes a license feature, so copy and move are tied to that
                // feature, unlike the entries built directly by MenuItemFactory.
                menu.Items.Add(CreateMenuItem(Loc.Get(StringTable.Lookup(-1905627629)), GetCopyCommand(), ThemeHelper.TintedIcon(StringTable.Lookup(-1905618762), ThemeHelper.ErrorColor()), LicenseFeature.CommanderOne, item));
                menu.Items.Add(CreateMenuItem(Loc.Get(StringTable.Lookup(-1905627600)), GetMoveCommand(), ThemeHelper.TintedIcon(StringTable.Lookup(-1905618762), ThemeHelper.ErrorColor()), LicenseFeature.CommanderOne, item));

                return menu;
            }

            return null;
        }

        private bool CanUploadToCurrentFolder()
        {
            // A missing current folder disables upload.
            return Content.CurrentFolder?.CanUploadFileInto ?? false;
        }

        private void CopyItemsToClipboard(BrowserItemViewModel item)
        {
            List<BrowserItemViewModel> items1 = Selection.Items.ToList();

            if (item != null)
                items1 = new List<BrowserItemViewModel> { item };

            foreach (var browserItemViewModel in items1)
            {
                // The cut mark is cleared on the copied items so they no longer look cut after a
                // copy.
                browserItemViewModel.IsCut = false;
            }

            CopyPasteManager.Instance.IsCutSelected = false;
            // IsCutSelected is set before the objects are added, so the manager treats the new
            // list as a copy.
            CopyPasteManager.Instance.AddObjects(items1.ToList());
        }

        private void CutItems(BrowserItemViewModel item)
        {
            // The cut mark is cleared on every listed item first, so only the new set shows as
            // cut; if an item is in both sets it ends up marked, because the marking runs
            // afterwards.
            foreach (var browserItemViewModel in Content.Items)
            {
                browserItemViewModel.IsCut = false;
            }

            List<BrowserItemViewModel> items1 = Selection.Items.ToList();

            if (item != null)
                items1 = new List<BrowserItemViewModel> { item };

            foreach (var browserItemViewModel in items1)
            {
                browserItemViewModel.IsCut = true;
            }

            CopyPasteManager.Instance.IsCutSelected = true;
            CopyPasteManager.Instance.AddObjects(items1);
        }

        protected override Task OnLoaded()
        {
            // A browser created for a given folder opens there; otherwise it opens at the
            // content's home folder.
            Navigation.Navigate(initialFolder ?? Content.HomeFolder);
            Dialog.TreeView.ItemContextMenuCallback += BuildTreeItemContextMenu;
            return base.OnLoaded();
        }

        private List<MenuItem> BuildTreeItemContextMenu(TreeViewItem treeViewItem)
        {
            // Tree rows whose data context is not a browser item get null, not an empty list.
            if (!(treeViewItem.DataContext is BrowserItemViewModel item))
                return null;

            // Parent, virtual and account-less entries get an empty menu.
            if (item.Type == StorageEntryType.Parent || item.Type == StorageEntryType.Virtual || item.Account == null)
                return new List<MenuItem>();

            // The shared item menu is requested with its second argument true, and only MenuItem
            // entries are kept.
            return GetItemContextMenu(item, true).OfType<MenuItem>().ToList();
        }

        #region HotKeys
        public override void RegisterHotkeys(HotkeyBinder hotkeys)
        {
            var binder = hotkeys
                .Add(StringTable.Lookup(-1905627185), GetPropertiesCommand())
                .Add(StringTable.Lookup(-1905627167), GetOpenCommand())
                .Add(StringTable.Lookup(-1905627149), GetNewFileCommand())
                .Add(StringTable.Lookup(-1905627261), GetBookmarkCommand())
                .Add(StringTable.Lookup(-1905627248), GetGoHomeCommand())
                .Add(StringTable.Lookup(-1905627229), OpenInNewTabCommand)
                .Add(StringTable.Lookup(-1905627208), GetNavigateCommand())
                .Add(StringTable.Lookup(-1905627316), GetBackCommand())
                .Add(StringTable.Lookup(-1905627296), GetSortCommand())
                .Add(StringTable.Lookup(-1905627277), GetRenameCommand());

            // The last key closes this browser when it is the secondary pane of a split view, or
            // toggles the split otherwise; the cast gives both branches the ICommand type.
            binder.Add(StringTable.Lookup(-1905627385), IsSplitViewSecondaryBrowser ? CloseSecondaryBrowserCommand : (ICommand)ToggleSplitViewCommand);
        }
        #endregion

        private void OpenFolderInNewTab(BrowserItemViewModel item)
        {
            if (item == null)
                item = Selection.Item;

            // Files are ignored; only folders open in a new tab.
            if (item == null || !item.IsDirectory)
                return;

            // The new browser starts at the chosen folder with split view enabled and is opened
            // through the tabs manager with this browser as the reference tab.
            var browser = new CloudBrowserViewModel(item) { EnableSplitView = true }.BuildUp();
            TabsControlManager.Instance.Open(browser, this);
        }

        void AddItemToFavorites(BrowserItemViewModel item)
        {
            // Favorites store the item's underlying model, not the view model.
            FavoritesService.AddToFavorites(item.Model);
        }

        void RemoveItemFromFavorites(BrowserItemViewModel item)
        {
            FavoritesService.RemoveFromFavorites(item.Model);
        }

        private bool CanSendItems(BrowserItemViewModel item)
        {
            List<BrowserItemViewModel> items1 = Selection.Items.ToList();

            if (item != null)
                items1 = new List<BrowserItemViewModel> { item };

            // All() on an empty selection returns true, so this check passes with nothing
            // selected.
            return items1.All(i => i.IsFile);
        }

        private bool CanLinkItems(BrowserItemViewModel item)
        {
            List<BrowserItemViewModel> items1 = Selection.Items.ToList();

            if (item != null)
                items1 = new List<BrowserItemViewModel> { item };

            // Only the share flag is checked here; CanShareAllItems also applies the folder rule
            // of IsShareableAsLink.
            return items1.All(i => i.CanBeSharedAsLink);
        }

        private bool CanExportItems(BrowserItemViewModel item)
        {
            List<BrowserItemViewModel> items1 = Selection.Items.ToList();

            if (item != null)
                items1 = new List<BrowserItemViewModel> { item };

            // As with sending, an empty selection passes because All() is true on an empty list.
            return items1.All(i => i.IsFile);
        }

        private bool CanPasteClipboardItems(List<BrowserItemViewModel> items)
        {
            List<BrowserItemViewModel> items1 = CopyPasteManager.Instance.GetObjects();

            // An empty clipboard disables paste; otherwise each copied object must belong to an
            // account.
            if (!items1.Any())
                return false;

            return items1.All(i => i.Account != null);
        }

        private bool CanMergeClipboardItems(List<BrowserItemViewModel> items)
        {
            List<BrowserItemViewModel> items1 = CopyPasteManager.Instance.GetObjects();

            if (items1.Any())
            {
                // Merging needs a non-empty clipboard holding only folders.
                return items1.All(i => i.IsDirectory);
            }

            return false;
        }

        private bool CanEditMultipleSelection()
        {
            // A single selected item or none gives false; two or more must all be renameable.
            if (Selection.Items.Count > 1)
            {
                return Selection.Items.All(i => i.CanBeRenamed);
            }

            return false;
        }

        private bool CanShareAllItems(BrowserItemViewModel item)
        {
            List<BrowserItemViewModel> items1 = item == null
                ? Selection.Items.ToList()
                : new List<BrowserItemViewModel> { item };

            // An empty list gives false; otherwise each item must pass IsShareableAsLink,
            // including the folder rule for the account's API.
            if (items1.Count > 0)
            {
                return items1.All(IsShareableAsLink);
            }

            return false;
        }
    }
}
