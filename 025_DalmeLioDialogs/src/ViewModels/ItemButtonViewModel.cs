/*
 * Holds a selection of storage entries and their parent folder for a button, and exposes flags
 * based on the item count, the account logo of a single item, and a localized summary for several
 * items. Replacing Items raises change notifications for every derived property, which refreshes
 * the bound view. OpenCommand branches on the attached ItemButton: it either opens the item or its
 * parent folder in a new split-view tab, or shows a selection dialog in DialogOverlay. If that
 * dialog succeeds, it replaces the selection and raises SelectionChanged. Select lets an outside
 * dialog push a new selection the same way. Button, BrowserViewModelService, DialogOverlay and
 * DialogTitle are dereferenced with ! inside OpenCommand, so they must be set before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DalmeLio.Dialogs.Views;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Services;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using GalaSoft.MvvmLight;
using NeatView.Controls;
using NeatView.Controls.TabsControl;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels
{
    public class ItemButtonViewModel : ViewModelBase
    {
        /// <summary>
        /// Both constructors assign a list here, so Items is non-null from construction onward.
        /// </summary>
        private List<FileEntryBase> _items;
        private EventHandler? _selectionChanged;
        private ItemSelectionMode _itemSelectionMode;
        private FileEntryBase? _parentFolder;
        private string? _dialogTitle;
        private IBrowserViewModelService? _browserViewModelService;
        private SubDialogOverlay? _dialogOverlay;

        public ItemButtonViewModel(List<FileEntryBase> items, FileEntryBase? parentFolder = null)
        {
            // A null list becomes an empty one, so the count flags below can read Items.Count
            // without a null check.
            Items = items ?? [];
            ParentFolder = parentFolder;
        }

        /// <summary>
        /// A null item produces an empty selection, so IsEmpty is true and Item is null.
        /// </summary>
        public ItemButtonViewModel(FileEntryBase? item, FileEntryBase? parentFolder = null)
        {
            Items = [];
            if (item != null)
            {
                Items.Add(item);
            }
            ParentFolder = parentFolder;
        }

        public event EventHandler? SelectionChanged
        {
            add => _selectionChanged += value;
            remove => _selectionChanged -= value;
        }

        #region Properties

        public ItemSelectionMode ItemSelectionMode
        {
            get => _itemSelectionMode;
            set => _itemSelectionMode = value;
        }

        /// <summary>
        /// The parent folder of the selected storage element.
        /// </summary>
        public FileEntryBase? ParentFolder
        {
            get => _parentFolder;
            private set => _parentFolder = value;
        }

        public string? DialogTitle
        {
            get => _dialogTitle;
            set => _dialogTitle = value;
        }

        public IBrowserViewModelService? BrowserViewModelService
        {
            get => _browserViewModelService;
            set => _browserViewModelService = value;
        }

        public SubDialogOverlay? DialogOverlay
        {
            get => _dialogOverlay;
            set => _dialogOverlay = value;
        }

        /// <summary>
        /// The three flags split on Items.Count: 0 items gives IsEmpty, 1 gives IsSingleItem, and 3
        /// gives IsMultipleItem.
        /// </summary>
        public bool IsEmpty => Items.Count == 0;
        public bool IsSingleItem => Items.Count == 1;
        public bool IsMultipleItem => Items.Count > 1;

        /// <summary>
        /// Item is non-null here because &amp;&amp; only evaluates it when exactly one entry is
        /// held.
        /// </summary>
        public bool IsRootStorageSelected => IsSingleItem && Item!.Type == StorageEntryType.StorageRoot;

        /// <summary>
        /// Resource path to the image of the storage element.
        /// Obtained from the <see cref="Account"/> property.
        /// </summary>
        public string? AccountImage => Account?.SmallLogoResourcePath;

        /// <summary>
        /// The account associated with the selected storage element.
        /// </summary>
        public AccountBase? Account
        {
            get
            {
                // Item is only set for a single selection, so an empty or multiple selection
                // yields no account and no AccountImage.
                if (Item != null)
                {
                    return AccountsProvider.Instance.Get(Item.AccountId);
                }

                return null;
            }
        }

        public string MultipleItemsDescription
        {
            get
            {
                // Several items are needed for any text; 0 or 1 item returns an empty string.
                if (!IsMultipleItem) { return string.Empty; }

                // Both formats receive Items.Count, and only the "in folder" variant is chosen
                // when the parent folder is worth showing.
                if (!DisplayFolderInfoInMultipleSelectionMode)
                {
                    return Core.Localization.Loc.Get(Core.Localization.TK.FileDialogFramework.ItemButton.FormatMultipleSelectedItems, Items.Count);
                }
                return Core.Localization.Loc.Get(Core.Localization.TK.FileDialogFramework.ItemButton.FormatMultipleSelectedItemsInFolder, Items.Count);
            }
        }

        public bool DisplayFolderInfoInMultipleSelectionMode
        {
            get
            {
                if (!IsMultipleItem) { return false; }
                // For example, 3 items under an ordinary folder give true, while a null parent or
                // a storage root parent gives false.
                return ParentFolder != null && (ParentFolder.Type != StorageEntryType.StorageRoot);
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Called by the SelectItemsMVT dialog, to announce the new selection.
        /// </summary>
        public void Select(List<FileEntryBase>? items, FileEntryBase parentFolder)
        {
            // ParentFolder is assigned before Items because the Items setter also raises the
            // ParentFolder notification.
            ParentFolder = parentFolder;
            Items = items ?? [];
            _selectionChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Private methods

        public List<FileEntryBase> Items
        {
            get => _items;
            private set
            {
                // List<T> does not override Equals, so this compares references: assigning the
                // same list instance raises no notifications.
                if (Equals(value, _items))
                {
                    return;
                }

                _items = value;
                RaisePropertyChanged(nameof(Items));
                RaisePropertyChanged(() => IsEmpty);
                RaisePropertyChanged(() => IsSingleItem);
                RaisePropertyChanged(() => IsMultipleItem);
                RaisePropertyChanged(() => Account);
                RaisePropertyChanged(() => Item);
                RaisePropertyChanged(() => AccountImage);
                RaisePropertyChanged(() => MultipleItemsDescription);
                RaisePropertyChanged(() => DisplayFolderInfoInMultipleSelectionMode);
                RaisePropertyChanged(() => ParentFolder);
                RaisePropertyChanged(() => IsRootStorageSelected);
            }
        }

        /// <summary>
        /// The asynchronous body runs in three exclusive branches and returns early after either
        /// tab-opening branch.
        /// </summary>
        public ICommand OpenCommand => new DelegateCommand(async () =>
        {
            // Folder mode only applies when the single selected item is a directory; otherwise
            // control falls through to the later branches.
            if (Button!.OpenFolderMode && Item!.IsDirectory)
            {
                // Open the folder and close current dialog
                var browser = BrowserViewModelService!.CreateInstance(BrowserItem.Create(Item));
                browser.EnableSplitView = true;

                // If 1 file to select, init it's selected
                if (Button.FileToSelect != null)
                {
                    // Only the one file named by the button is preselected in the opened folder.
                    browser.ItemsToAutoSelect = new List<FileEntryBase> { Button.FileToSelect! };
                }

                // Open the new tab
                TabsControlManager.Instance.Open(browser);

                return;
            }

            // A parent belonging to the virtual account opens the browser at its root (null), not
            // at the folder itself.
            if (Button.OpenParentFolderMode)
            {
                // Open the parent folder and close current dialog
                var browser = ParentFolder!.AccountId == VirtualAccount.AccountId ?
                    BrowserViewModelService!.CreateInstance(null) :
                    BrowserViewModelService!.CreateInstance(BrowserItem.Create(ParentFolder));

                browser.EnableSplitView = true;
                // Every currently held item is preselected in the parent folder view.
                browser.ItemsToAutoSelect = Items;

                // Open the new tab
                TabsControlManager.Instance.Open(browser);

                return;
            }

            // Select multiple items
            BrowserItemViewModel? currentFolder = ParentFolder != null ? BrowserItem.Create(ParentFolder) : null;
            // A virtual storage root is treated like no folder at all, so the browser starts at
            // its top-level view.
            if (currentFolder?.ID == TK.VirtualStorage.Root)
            {
                currentFolder = null;
            }

            var itemBrowser = BrowserViewModelService!.CreateInstance(currentFolder);
            itemBrowser.ItemsToAutoSelect = Items;

            // Configure the SelectItemDialogViewModel
            var dialogVm = new SelectItemDialogViewModel(itemBrowser, ItemSelectionMode, DialogTitle!);
            // Search is turned off before the view model is built.
            dialogVm.DisableSearch = true;

            // BuildUp returns the instance that is shown, so later reads of DialogResult and
            // SelectedItems must use this reassigned variable.
            dialogVm = dialogVm.BuildUp();
            // Execution waits here until the overlay dialog closes.
            await DialogOverlay!.ShowDialog(new TitledDialogViewModel(dialogVm));

            // A cancelled dialog leaves both the folder and the items unchanged and raises no
            // event.
            if (dialogVm.DialogResult)
            {
                // Selection was OK. Get the current parent folder as the ParentFolder,
                // replace the Items with the selected items, and notify listeners to update.
                ParentFolder = dialogVm.CurrentFolder?.Model;
                // A fresh list is always created, so the reference check in the setter passes and
                // all notifications fire.
                Items = dialogVm.SelectedItems.Select(i => i.Model).ToList();
                _selectionChanged?.Invoke(this, EventArgs.Empty);
            }
        });

        /// <summary>
        /// Returns the selected item if 1 item is selected.
        /// </summary>
        public FileEntryBase? Item => IsSingleItem ? Items[0] : null;

        /// <summary>
        /// Determines which OpenCommand branch runs: OpenFolderMode, OpenParentFolderMode, or the
        /// selection dialog.
        /// </summary>
        public ItemButton? Button { get; set; }

        #endregion
    }
}
