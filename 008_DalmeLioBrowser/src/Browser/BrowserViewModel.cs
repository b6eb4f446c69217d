/*
 * An abstract dialog view model for a file browser that hands its work to helper objects for
 * navigation, search, selection, content, window and item properties, each built with a reference
 * back to it. Open, wheel-click and Esc commands are routed to those helpers, or to hooks that
 * subclasses override. The first Navigated event completes InitialNavigation, applies any pending
 * auto-selection, runs OnInitialNavigation and then unsubscribes itself. Menus and context menus
 * are rebuilt by virtual getters each time they are read. OnLoaded attaches the skin and device
 * handlers, and OnClosing detaches them and disposes Content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using DalmeLio.Browser.Args;
using DalmeLio.Browser.Hotkeys;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Browser.Models;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Core.ViewModels;
using DalmeLio.Requests.Notifications.Misc;
using GalaSoft.MvvmLight;
using Microsoft.Extensions.Logging;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace DalmeLio.Browser.Browser
{
    using Controls = DalmeLio.Browser.Controls;

	public abstract partial class BrowserViewModel : DialogViewModel<Controls.Browser>
    {
        protected BrowserViewModel()
        {
            ItemProperties = new BrowserItemProperties(this).BuildUp();
            Navigation = new BrowserNavigation(this);
            Search = new BrowserSearch(this);
            Selection = new BrowserSelection(this);
            // The event handler throws away the Task that OnSelectionChanged returns, so async
            // work in an override is not awaited and its exceptions go unobserved.
            Selection.SelectionChanged += (sender, args) => OnSelectionChanged();
            Content = new BrowserContent(this).BuildUp();
            Window = new BrowserWindow(this);
            // The handler unsubscribes itself after the first Navigated event, so only the first
            // navigation runs the initial-navigation logic.
            Navigation.Navigated += NavigationOnNavigated;
        }
        /// <summary>
        /// Completed once, by the first navigation, and exposed as InitialNavigation so callers can
        /// await the browser's first folder.
        /// </summary>
        private readonly TaskCompletionSource<bool> _navigatedInitially = new TaskCompletionSource<bool>();
        
        protected virtual Task OnSelectionChanged()
        {
            return Task.CompletedTask;
        }
        
        public BrowserNavigation Navigation { get; }
        public BrowserSelection Selection { get; }
        public abstract SubDialogOverlay DialogOverlay { get; }
        public BrowserWindow Window { get; }
        public ITriggerService TriggerService { get; set; }
        
        public ItemSelectionMode ItemSelectionMode { get; set; }

        /// <summary>
        /// OnOpen checks the same mode: None opens files through OnOpenFile, File passes them to
        /// OnDoubleClickCallback.
        /// </summary>
        public bool IsMainMode => ItemSelectionMode == ItemSelectionMode.None;
        
        public virtual bool ShowAdvancedSearch => IsMainMode;

        private List<FileEntryBase> _itemsToAutoSelect;

        public List<FileEntryBase> ItemsToAutoSelect
        {
            get => _itemsToAutoSelect;
            set
            {
                // List does not override Equals, so this is a reference comparison; a new list
                // with the same entries still replaces the old one and raises the change.
                if (Equals(value, _itemsToAutoSelect)) return;
                _itemsToAutoSelect = value;
                RaisePropertyChanged(nameof(ItemsToAutoSelect));
            }
        }

        public BrowserSearch Search { get; }
        public BrowserItemProperties ItemProperties { get; }

        public Task InitialNavigation => _navigatedInitially.Task;

        public BrowserViewModel SplitViewMainBrowser { get; set; }
        public BrowserContent Content { get; }
        
        /// <summary>
        /// Each read creates a new DelegateCommand, so two reads never return the same instance.
        /// </summary>
        public ICommand OpenCommand => new DelegateCommand<BrowserItemViewModel>(OnOpen);
        public ICommand WheelClickCommand => new DelegateCommand<BrowserItemViewModel>(OnWheelClick);

        
        public ICommand OnEscCommand => new DelegateCommand(OnEsc);

        /// <summary>
        /// Esc does one thing only: it stops a running action while the view model or the current
        /// folder is busy, and otherwise clears the selection.
        /// </summary>
        private void OnEsc()
        {
            if (IsBusy || Content.CurrentFolder.IsBusy)
            {
                Navigation.StopActionCommand.Execute(null);
            }
            else
            {
                Selection.ClearSelectionCommand.Execute(null);
            }
        }
        
        public DelegateCommand CreateDirectoryCommand { get; set; }

        private async void OnOpen(BrowserItemViewModel item)
        {
            // A null parameter falls back to the selected item. The current folder is ignored, so
            // opening it never navigates into itself.
            item = item ?? Selection.Item;
            if(item == null || item == Content.CurrentFolder) 
                return;
            // Directories navigate in every selection mode. Files are handled only in None and
            // File mode; in any other mode nothing happens.
            if (item.IsDirectory)
            {
                Navigation.Navigate(item, NavigationType.NewFolder);
            }
            else if(ItemSelectionMode == ItemSelectionMode.None)
            {
                OnOpenFile(item);
            }
            else if (ItemSelectionMode == ItemSelectionMode.File)
            {
                OnDoubleClickCallback?.Invoke(item);
            }
        }

        /// <summary>
        /// Called only in File mode, for non-directory items; if it is null, opening a file does
        /// nothing.
        /// </summary>
        public Action<BrowserItemViewModel> OnDoubleClickCallback;

        private void OnWheelClick(BrowserItemViewModel obj)
        {
            // Only real folders pass: dialog items, DummyFileEntry models and files return early.
            // The pushed notification asks for the folder to open in the background, with this
            // browser as its source.
            if (obj is BrowserDialogItemViewModel || obj.Model is DummyFileEntry || !obj.IsDirectory) 
                return;
            TriggerService.Push(new RaiseFolderOpenNotification
            {
                Folder           = obj.Model,
                OpenInBackground = true,
                Source           = this
            });
        }

        public async void ShowInBrowserDialog(DialogViewModel dlg)
        {
            var overlay = new SubDialogOverlayWithPanes();
            // Clears every child of BrowserPageGrid, so whatever the grid showed before is
            // replaced by the new overlay.
            Dialog.BrowserPageGrid.Children.Clear();
            Dialog.BrowserPageGrid.Children.Add(overlay);
            // The dialog gets its overlay reference before ShowDialog runs.
            dlg.OverlayWithPanes = overlay;
            await overlay.MainOverlay.ShowDialog(dlg, true);
        }
        
        private bool _isSplitViewActive;
        public bool IsSplitViewActive
        {
            get => _isSplitViewActive;
            set
            {
                if(value == _isSplitViewActive) return;
                _isSplitViewActive = value;
                RaisePropertyChanged(nameof(IsSplitViewActive));
            }
        }
        
        private bool _enableSplitView;
        public virtual bool EnableSplitView
        {
            get => _enableSplitView;
            set
            {
                if(value == _enableSplitView) return;
                _enableSplitView = value;
                RaisePropertyChanged(nameof(EnableSplitView));
            }
        }
        
        public bool IsSplitViewSecondaryBrowser { get; set; }

        public ICommand CloseSecondaryBrowserCommand { get; set; }

        public virtual void OnOpenFile(BrowserItemViewModel item){}
        public virtual void RegisterHotkeys(HotkeyBinder hotkeys){}
        protected virtual void OnInitialNavigation()
        {
            
        }
        private async void NavigationOnNavigated(object sender, NavigatedEventArgs e)
        {
            // TrySetResult ignores later calls, so a further Navigated event during the 200 ms
            // await, before this handler detaches itself, leaves the task as it is.
            _navigatedInitially.TrySetResult(true);
            
            // if we have items to auto-select, we have to wait a bit because the folder content load is async
            if (ItemsToAutoSelect != null)
            {
                // While this delay is pending the handler is still attached, which the comment
                // above covers.
                await Task.Delay(200);
                this.SelectItems(ItemsToAutoSelect);
                // Cleared once applied, so the list is not selected again; this also raises the
                // property change.
                ItemsToAutoSelect = null;
            }
            // Runs after auto-selection, so an override sees those items already selected.
            OnInitialNavigation();
            Navigation.Navigated -= NavigationOnNavigated;
        }

        public IEnumerable NewMenuItems => GetNewMenuSubItems();
        public IEnumerable ViewMenuItems => GetViewMenuSubItems();
        public IEnumerable SortItems => GetSortSubItems();

        public IEnumerable ToolBarButtons => GetBrowserToolbarButtons();
        
        public ICollectionView BrowserContextMenuItems => GetBrowserContextMenu();
        
        /// <summary>
        /// Returns null when nothing is selected, the multi-file menu for two or more items, and
        /// for one item that item's menu wrapped in its default collection view, or null if there
        /// is none.
        /// </summary>
        public ICollectionView FileContextMenuItems     
        {
            get
            {
                if (!Selection.Items.Any())
                    return null;          
                
                if (Selection.Items.Count > 1)
                {
                    return GetMultipleFilesContextMenu();
                }

                var items = GetItemContextMenu(Selection.Item);
                if (items == null) return null;
                    
                return CollectionViewSource.GetDefaultView(items);
            }
        }

        /// <summary>
        /// Each read builds a new ItemIcon control for the current folder; with no Content the
        /// icon's File is null.
        /// </summary>
        public override object Icon => new Controls.ItemIcon(){File = Content?.CurrentFolder};

        public override string Title => Content?.CurrentFolder?.Name;

        protected override Task OnLoaded()
        {
            // Removing the handler before adding it means repeated loads leave only one
            // subscription. TriggerService must be assigned before loading, because it is used
            // without a null check.
            AppSkin.Current.SkinChanged -= CurrentOnSkinChanged;
            AppSkin.Current.SkinChanged += CurrentOnSkinChanged;
            ItemProperties.OnLoaded();
            TriggerService.Subscribe<DeviceConnect>(this, OnDeviceConnect);
            return base.OnLoaded();
        }

        protected override Task OnReLoaded()
        {
            this.FocusV2();
            return base.OnReLoaded();
        }

        private void OnDeviceConnect(DeviceConnect obj)
        {
            // Refreshes only when the current folder's account ID equals 1000; a null folder or
            // account skips the refresh.
            if (Content.CurrentFolder?.Account?.ID == 1000)
            {
                Navigation.Refresh();
            }
        }

        private void CurrentOnSkinChanged(object sender, EventArgs e)
        {
            Dialog.UpButton.Visibility      = Visibility.Collapsed;
            Dialog.UpButton.Visibility      = Visibility.Visible;
            Dialog.RefreshButton.Visibility = Visibility.Collapsed;
            Dialog.RefreshButton.Visibility = Visibility.Visible;
            // Raising ToolBarButtons makes bindings read it again, which calls
            // GetBrowserToolbarButtons and builds a new toolbar.
            RaisePropertyChanged(() => ToolBarButtons);
        }

        /// <summary>
        /// Undoes OnLoaded's subscriptions. Content is disposed here, so it must not be used after
        /// closing. The base OnClosing is not called.
        /// </summary>
        protected override Task OnClosing(CancelEventArgs args)
        {
            AppSkin.Current.SkinChanged -= CurrentOnSkinChanged;
            Content.Dispose();
            ItemProperties.OnClosed();
            TriggerService.UnsubscribeFromAll(this);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The base returns null for every item, which makes FileContextMenuItems null for a single
        /// selection until a subclass overrides this.
        /// </summary>
        protected virtual IEnumerable GetItemContextMenu(BrowserItemViewModel item, bool isTreeViewItem = false)
        {
            return null;
        }

        protected virtual ICollectionView GetBrowserContextMenu()
        {
            return null;
        }

        protected virtual ICollectionView GetBrowserToolbarButtons()
        {
            return null;
        }

        protected virtual IEnumerable GetNewMenuSubItems()
        {
            return null;
        }

        protected virtual IEnumerable GetViewMenuSubItems()
        {
            return new []
            {
                new MenuItem()
                {
                    // Neither item sets a CommandParameter, so the shared toggle command receives
                    // null from both.
                    Header = Messages.Dialog_View_ShowHiddenFiles_ToggleButton,
                    Command = ItemProperties.ToggleShowHiddenFilesCommand
                },
                new MenuItem()
                {
                    Header = "Hidden for new Folders",
                    Command = ItemProperties.ToggleShowHiddenFilesCommand
                },
            };
        }

        /// <summary>
        /// The sort keys of the listing; each sets Window's sorting type (BrowserContent keeps
        /// folders first and sorts by it).
        /// </summary>
        protected virtual IEnumerable GetSortSubItems()
        {
            return new []
            {
                new MenuItem()
                {
                    Header = Messages.SortBy_Name_ToggleButton,
                    Command = Window.ChangeSortTypeCommand,
                    CommandParameter = SortingType.Name
                },
                new MenuItem()
                {
                    Header = Messages.SortBy_Type_ToggleButton,
                    Command = Window.ChangeSortTypeCommand,
                    CommandParameter = SortingType.Type
                },
                new MenuItem()
                {
                    Header = Messages.SortBy_Size_ToggleButton,
                    Command = Window.ChangeSortTypeCommand,
                    CommandParameter = SortingType.Size
                },
                new MenuItem()
                {
                    Header = Messages.SortBy_DateModified_ToggleButton,
                    Command = Window.ChangeSortTypeCommand,
                    CommandParameter = SortingType.Modification
                },
                new MenuItem()
                {
                    Header = Messages.SortBy_DateCreated_ToggleButton,
                    Command = Window.ChangeSortTypeCommand,
                    CommandParameter = SortingType.Creation
                }
            };
        }
        
        protected virtual ICollectionView GetMultipleFilesContextMenu() { return null; }
        /// <summary>
        /// Unlike ShowInBrowserDialog, this leaves BrowserPageGrid untouched and shows the dialog
        /// in the existing sub-dialog overlay.
        /// </summary>
        public async Task ShowSubDialog(DialogViewModel dlg)
        {
            await Dialog.SubDialogOverlay.ShowDialog(dlg);
        }

        public virtual void OnSearch(string searchQuery)
        {
            // Search works only inside a folder that has an account; otherwise this does nothing.
            if (Content.CurrentFolder.Account != null)
            {
                // The scope is a one-element list holding the current folder, and the results
                // folder is reached by navigating to it like any other folder.
                List<BrowserItemViewModel> folders = new List<BrowserItemViewModel>(){Content.CurrentFolder};
                var searchFolder = new SearchResultsFolderViewModel(this, searchQuery, folders).BuildUp();
                Navigation.Navigate(searchFolder, NavigationType.NewFolder);
            }
        }

        public virtual void OnAdvancedSearch()
        {
            
        }

        /// <summary>
        /// Subclasses can override this to wrap entries in their own item view model types.
        /// </summary>
        public virtual BrowserItemViewModel CreateItem(FileEntryBase it)
        {
            return BrowserItem.Create(it);
        }

        public void OpenDialog(Type type)
        {
            // `.Result` blocks the caller until the home folder's content has loaded. Types must
            // match exactly, so subclasses of `type` do not count, and if no child matches, null
            // is passed to Navigate.
            var child = Content.HomeFolder.GetContent().Result.FirstOrDefault(it => it.GetType() == type);
            Navigation.Navigate(child, NavigationType.NewFolder);
        }
    }
}
