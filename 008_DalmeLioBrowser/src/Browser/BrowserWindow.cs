/*
 * Acts as the view-model behind one browser pane. It is built with a BrowserViewModel and initial
 * view, tree and sort values from SettingsBrowser, then wired to its Browser control when that
 * control raises Initialized. OnInitialized takes the tree and list controls, hooks key, focus and
 * context-menu events, and binds hotkeys to the browser's commands. The view, tree and sort
 * setters write back to the shared settings object unless PreventSettingsUpdate is set. In split
 * view, ActivePane on the main pane's instance records which pane last got keyboard focus, and
 * FocusContent sends focus there.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using DalmeLio.Browser.Controls;
using DalmeLio.Browser.Hotkeys;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Browser.Models;
using DalmeLio.Browser.Settings;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Browser.Browser;

public class BrowserWindow : ViewModelBase
{
  private readonly BrowserViewModel _browser;
  private KnownView _viewMode;
  private bool _isTreeViewVisible;
  private double _treeViewWidth;
  private readonly SettingsBrowser _settings;
  /// <summary>
  /// Assigned once, by the first OnInitialized call; later calls return early.
  /// </summary>
  private Controls.Browser? _browserControl;

  private string? _displayStatus;

  private bool _preventBrowserContextMenu;

  private bool _preventItemContextMenu;
  private int _itemsCount;

  private bool _preventAddingToFavorites;

  private bool _displayStatusShowSpinner;

  /// <summary>
  /// Disposed when the browser raises Closed.
  /// </summary>
  private HotkeyBinder? _hotkeys;

  public BrowserWindow(BrowserViewModel browser)
  {
    _browser = browser;
    _settings = SettingsProvider.Instance.GetSettings<SettingsBrowser>();
    _viewMode = _settings.DefaultBrowserView;
    IsTreeViewVisible = _settings.IsTreeViewVisible;
    TreeViewWidth = _settings.TreeViewWidth;
  }

  /// <summary>
  /// Each read builds a new command; mouse buttons are handled in OnMouseDown.
  /// </summary>
  public ICommand MouseDownCommand => new DelegateCommand<MouseButtonEventArgs>(OnMouseDown);

  public bool VirtualizationEnabled => IsVirtualizationEnabled();

  /// <summary>
  /// TreeView and ListView stay null until OnInitialized runs.
  /// </summary>
  public EnhancedTreeView TreeView { get; private set; }

  public EnhancedListView ListView { get; private set; }

  public SortingDirection? SortingDirection
  {
    get => _settings.SortingDirection;
    // The getter reads the settings object, so with PreventSettingsUpdate set the stored value
    // does not change, yet the change notification is still raised.
    private set
    {
      if (value == _settings.SortingDirection)
      {
        return;
      }

      if (!PreventSettingsUpdate)
      {
        _settings.SortingDirection = value;
      }

      RaisePropertyChanged(ResourceStringLoader.GetString(-1412322944));
    }
  }

  public SortingType? SortingType
  {
    get => _settings.SortingType;
    private set
    {
      if (value == _settings.SortingType)
      {
        return;
      }

      if (!PreventSettingsUpdate)
      {
        _settings.SortingType = value;
      }

      RaisePropertyChanged(ResourceStringLoader.GetString(-1412322889));
    }
  }

  public bool PreventBrowserContextMenu
  {
    get => _preventBrowserContextMenu;
    set
    {
      if (value == _preventBrowserContextMenu)
      {
        return;
      }

      _preventBrowserContextMenu = value;
      RaisePropertyChanged();
    }
  }

  public bool ShowFolderBackground => _settings.ShowFolderBackground;

  public bool PreventItemContextMenu
  {
    get => _preventItemContextMenu;
    set
    {
      if (value == _preventItemContextMenu)
      {
        return;
      }

      _preventItemContextMenu = value;
      RaisePropertyChanged();
    }
  }

  public bool PreventAddingToFavorites
  {
    get => _preventAddingToFavorites;
    set
    {
      if (value == _preventAddingToFavorites)
      {
        return;
      }

      _preventAddingToFavorites = value;
      RaisePropertyChanged();
    }
  }

  public string? DisplayStatus
  {
    get => _displayStatus;
    private set
    {
      if (value == _displayStatus)
      {
        return;
      }

      _displayStatus = value;
      RaisePropertyChanged();
    }
  }

  public bool DisplayStatusShowSpinner
  {
    get => _displayStatusShowSpinner;
    private set
    {
      if (value == _displayStatusShowSpinner)
      {
        return;
      }

      _displayStatusShowSpinner = value;
      RaisePropertyChanged(ResourceStringLoader.GetString(-1412323287));
    }
  }

  public bool IsFavoritesFolder => _browser?.Content?.CurrentFolder?.Type == StorageEntryType.FavoritesFolder;

  public bool PreventSettingsUpdate { get; set; }

  /// <summary>
  /// Set on the main pane's instance, either to itself or by a secondary pane's focus handler, so
  /// FocusContent can forward focus to the last focused pane.
  /// </summary>
  public BrowserWindow? ActivePane { get; private set; }

  public ICommand ChangeViewCommand => new DelegateCommand<KnownView>(OnChangeView);

  private void OnChangeView(KnownView obj)
  {
    ViewMode = obj;
  }

  public ICommand ToggleTreeViewCommand => new DelegateCommand(() => { IsTreeViewVisible = !IsTreeViewVisible; });

  public ICommand ChangeSortTypeCommand => new DelegateCommand<SortingType>(OnChangeSortType);

  public ICommand ChangeSortDirectionCommand => new DelegateCommand<SortingDirection>(OnChangeSortDirection);

  /// <summary>
  /// Registered by the Browser control's constructor on its Initialized event, so sender is that
  /// control.
  /// </summary>
  public async void OnInitialized(object sender, EventArgs e)
  {
    if (_browserControl != null)
    {
      return;
    }

    _browserControl = (Controls.Browser)sender;
    // A secondary split-view pane reuses the main pane's overlay, so both panes show one overlay;
    // a standalone or main pane uses its control's own overlay.
    BrowserAppOverlay = _browser.SplitViewMainBrowser == null
      ? _browserControl.DefaultOverlay
      : _browser.SplitViewMainBrowser.Window.BrowserAppOverlay;

    TreeView = _browserControl.TreeView;
    ListView = _browserControl.ItemsListView;

    // Copies the flags as they are now; later changes to the Prevent properties are not pushed to
    // the list from here.
    ListView.PreventContextMenu = PreventBrowserContextMenu;
    ListView.PreventItemContextMenu = PreventItemContextMenu;

    _browserControl.PreviewKeyDown += BrowserControlOnKeyDown;

    ListView.ContextMenuOpening += ListViewOnContextMenuOpening;

    ListView.PreviewKeyDown += ListViewOnPreviewKeyDown;

    _browserControl.GotKeyboardFocus += BrowserControlOnGotKeyboardFocus;

    BindHotkeys();
  }

  private void BindHotkeys()
  {
    // View hotkeys all share ChangeViewCommand and pass the target KnownView as the parameter.
    // RegisterHotkeys lets the browser add its own entries before Apply activates the set.
    _hotkeys = new HotkeyBinder(_browserControl!)
      .Add(HotkeyActions.Open, _browser.OpenCommand)
      .Add(HotkeyActions.Back, _browser.Navigation.NavigateBackwardCommand)
      .Add(HotkeyActions.Forward, _browser.Navigation.NavigateForwardCommand)
      .Add(HotkeyActions.Up, _browser.Navigation.NavigateUpCommand)
      .Add(HotkeyActions.Home, _browser.Navigation.NavigateHomeCommand)
      .Add(HotkeyActions.Refresh, _browser.Navigation.RefreshCommand)
      .Add(HotkeyActions.Search, _browser.Search.FocusSearchBoxCommand)
      .Add(HotkeyActions.AdvancedSearch, _browser.Search.OpenAdvancedSearchCommand)
      .Add(HotkeyActions.Escape, _browser.OnEscCommand)
      .Add(HotkeyActions.NewFolder, _browser.CreateDirectoryCommand)
      .Add(HotkeyActions.Details, _browser.ItemProperties.ShowPropertiesCommand)
      .Add(HotkeyActions.ToggleTree, ToggleTreeViewCommand)
      .Add(HotkeyActions.ViewIcons, ChangeViewCommand, KnownView.Icons)
      .Add(HotkeyActions.ViewDetails, ChangeViewCommand, KnownView.Details)
      .Add(HotkeyActions.ViewPreview, ChangeViewCommand, KnownView.Preview);

    _browser.RegisterHotkeys(_hotkeys);
    _hotkeys.Apply();

    _browser.Closed += (_, _) => _hotkeys.Dispose();
  }

  /// <summary>
  /// A secondary pane reports itself to the main pane's instance. The main pane marks itself only
  /// when focus is not inside the split-view container, which holds the other pane.
  /// </summary>
  private void BrowserControlOnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
  {
    var mainWindow = _browser.SplitViewMainBrowser?.Window;
    if (mainWindow != null)
    {
      mainWindow.ActivePane = this;
    }
    else if (_browserControl!.SplitViewContainer?.IsKeyboardFocusWithin != true)
    {
      ActivePane = this;
    }
  }

  /// <summary>
  /// Gives arrow and paging keys a starting point when the focused list has items but no selection
  /// and no modifier is held. Forward keys select the first item and backward keys select the last
  /// one. For example, Up on a five-item list selects index 4.
  /// </summary>
  private void ListViewOnPreviewKeyDown(object sender, KeyEventArgs e)
  {
    if (Keyboard.FocusedElement != ListView ||
        ListView.SelectedItem != null || ListView.Items.Count == 0 ||
        Keyboard.Modifiers != ModifierKeys.None)
    {
      return;
    }

    int newIndex;
    switch (e.Key)
    {
      case Key.Home:
      case Key.PageDown:
      case Key.Right:
      case Key.Down:
        newIndex = 0;
        break;

      case Key.End:
      case Key.PageUp:
      case Key.Left:
      case Key.Up:
        newIndex = ListView.Items.Count - 1;
        break;

      default:
        return;
    }

    ListView.SelectedIndex = newIndex;
    BrowserWindow.FocusList(ListView);
    e.Handled = true;
  }

  /// <summary>
  /// Static because it only uses the event arguments and the item container.
  /// </summary>
  private static void ListViewOnContextMenuOpening(object sender, ContextMenuEventArgs e)
  {
    if (e.OriginalSource is not DependencyObject source)
    {
      return;
    }

    // The click may land on a child element of the item, so the handler walks up the tree to the
    // ListViewItem.
    var container = source as ListViewItem ?? GuiUtils.FindParent<ListViewItem>(source);
    if (container == null)
    {
      return;
    }

    // opened with keyboard?
    if (e.CursorLeft < 0 && e.CursorTop < 0)
    {
      // move context menu under the selected item
      ContextMenuService.SetPlacement(container, System.Windows.Controls.Primitives.PlacementMode.Bottom);
      ContextMenuService.SetPlacementTarget(container, container);
      ContextMenuService.SetHorizontalOffset(container, 40);
    }
    else
    {
      // Clears any keyboard placement left on a reused container so mouse-opened menus appear at
      // the pointer again.
      container.ClearValue(ContextMenuService.PlacementProperty);
      container.ClearValue(ContextMenuService.PlacementTargetProperty);
      container.ClearValue(ContextMenuService.HorizontalOffsetProperty);
    }
  }

  private void BrowserControlOnKeyDown(object sender, KeyEventArgs e)
  {
    // Sends key presses to the overlay's current content when its DataContext implements
    // IKeyDownHandler.
    if ((_browser.Window.BrowserAppOverlay.Content as UserControl)?.DataContext is IKeyDownHandler handler)
    {
      handler.OnKeyDown(sender, e);
    }
  }

  /// <summary>
  /// Unlike the sort properties, this setter always stores the value and raises the notification,
  /// even when the value is unchanged.
  /// </summary>
  public bool IsTreeViewVisible
  {
    get => _isTreeViewVisible;
    set
    {
      _isTreeViewVisible = value;
      if (!PreventSettingsUpdate)
      {
        _settings.IsTreeViewVisible = value;
      }

      RaisePropertyChanged(() => IsTreeViewVisible);
    }
  }

  public double TreeViewWidth
  {
    get => _treeViewWidth;
    set
    {
      _treeViewWidth = value;
      if (!PreventSettingsUpdate)
      {
        _settings.TreeViewWidth = value;
      }

      RaisePropertyChanged(() => TreeViewWidth);
    }
  }

  /// <summary>
  /// Needs OnInitialized to have run first, because it clears the list selection through ListView.
  /// </summary>
  public KnownView ViewMode
  {
    get => _viewMode;
    set
    {
      _viewMode = value;
      if (!PreventSettingsUpdate)
      {
        _settings.DefaultBrowserView = value;
      }

      ListView.UnselectAll();
      RaisePropertyChanged(() => ViewMode);
    }
  }

  public UserControl BrowserAppOverlay { get; private set; }

  public Task Show(DialogViewModel vm)
  {
    return _browser.DialogOverlay.ShowDialog(vm);
  }

  /// <summary>
  /// Writes the field directly, so the saved tree-visibility setting stays as it was.
  /// </summary>
  public void HideTreeView()
  {
    _isTreeViewVisible = false;
    RaisePropertyChanged(() => IsTreeViewVisible);
  }

  public void DisableMultiSelect()
  {
    ListView.SelectionMode = SelectionMode.Single;
    DragSelection.SetEnabled(ListView, false);
  }

  /// <summary>
  /// Does nothing before initialization. If another pane is active and still visible, focus goes
  /// there. If that pane is hidden, ActivePane is reset and this pane takes focus. A list inside
  /// the in-browser page is preferred over the main items list.
  /// </summary>
  public void FocusContent()
  {
    if (ListView is null)
    {
      return;
    }

    if (ActivePane is not null && !ReferenceEquals(ActivePane, this))
    {
      if (ActivePane._browserControl?.IsVisible == true)
      {
        // split view: move active browser
        ActivePane.FocusContent();
        return;
      }

      ActivePane = null;
    }

    var list = InBrowserPageList();
    if (list is not null)
    {
      FocusList(list);
    }
    else
    {
      FocusList(ListView);
    }
  }

  private ListView? InBrowserPageList()
  {
    var grid = _browserControl?.BrowserPageGrid;
    return grid is not { Children.Count: > 0 } ? null : grid.FindVisualChild<ListView>();
  }

  /// <summary>
  /// ScrollIntoView plus UpdateLayout makes the selected item's container exist, even when the list
  /// is virtualized, before the code looks it up. Errors from scrolling are swallowed. If the
  /// container cannot take focus, the list itself is focused.
  /// </summary>
  public static void FocusList(ListView list)
  {
    if (list is not { IsVisible: true })
    {
      return;
    }

    var selected = list.SelectedItem;
    if (selected != null)
    {
      try
      {
        list.ScrollIntoView(selected);
        list.UpdateLayout();
      }
      catch
      {
      }

      if (list.ItemContainerGenerator.ContainerFromItem(selected) is UIElement el && el.IsVisible && el.Focus())
      {
        return;
      }
    }

    list.Focus();
  }

  /// <summary>
  /// When no direction is set, Ascending is supplied. RaiseSortingChanged runs after both values
  /// are in place, so the content re-sorts once.
  /// </summary>
  private void OnChangeSortType(SortingType obj)
  {
    SortingType = obj;
    if (SortingDirection == null)
    {
      SortingDirection = Models.SortingDirection.Ascending;
    }

    _browser.Content.RaiseSortingChanged();
  }

  /// <summary>
  /// When no sort type is set, Name is supplied; the result is then announced the same way.
  /// </summary>
  private void OnChangeSortDirection(SortingDirection obj)
  {
    SortingDirection = obj;
    if (SortingType == null)
    {
      SortingType = Models.SortingType.Name;
    }

    _browser.Content.RaiseSortingChanged();
  }

  public void UpdateStatus(string status, bool showProgressBar = false)
  {
    DisplayStatus = status;
    DisplayStatusShowSpinner = showProgressBar;
  }

  public void ClearStatus()
  {
    DisplayStatus = null;
    DisplayStatusShowSpinner = false;
  }

  /// <summary>
  /// Always and Never override the item count. In automatic mode the check is strictly greater than
  /// the threshold, so with a threshold of 500, 500 items stay unvirtualized and 501 are
  /// virtualized.
  /// </summary>
  private bool IsVirtualizationEnabled()
  {
    // obey user settings first
    if (_settings.ItemsVirtualization == ItemsVirtualization.Always)
    {
      return true;
    }

    if (_settings.ItemsVirtualization == ItemsVirtualization.Never)
    {
      return false;
    }

    // Automatic behavior: if total items count is above the threshold - enable virtualization
    return _itemsCount > _settings.VirtualizationThreshold;
  }

  /// <summary>
  /// Stores the count and raises the notification so bindings read VirtualizationEnabled again.
  /// </summary>
  public void EnsureVirtualization(int itemsCount)
  {
    _itemsCount = itemsCount;
    RaisePropertyChanged(() => VirtualizationEnabled);
  }

  /// <summary>
  /// Mouse back and forward buttons run navigation only when the command allows it; other buttons
  /// are ignored.
  /// </summary>
  private void OnMouseDown(MouseButtonEventArgs obj)
  {
    if (obj.ChangedButton == MouseButton.XButton1)
    {
      if (_browser.Navigation.NavigateBackwardCommand.CanExecute(null))
      {
        _browser.Navigation.NavigateBackwardCommand.Execute(null);
      }
    }
    else if (obj.ChangedButton == MouseButton.XButton2)
    {
      if (_browser.Navigation.NavigateForwardCommand.CanExecute(null))
      {
        _browser.Navigation.NavigateForwardCommand.Execute(null);
      }
    }
  }
}
