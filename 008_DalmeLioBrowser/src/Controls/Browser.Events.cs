using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using NeatView.Misc;

namespace DalmeLio.Browser.Controls;

/// <summary>
/// Hands the view's events to the browser view model's commands.
/// </summary>
public partial class Browser
{
  private BrowserViewModel ViewModel => DataContext as BrowserViewModel;

  /// <summary>
  /// Mouse back/forward buttons navigate; a middle click on a folder opens it in a new tab.
  /// </summary>
  private void Browser_OnMouseDown(object sender, MouseButtonEventArgs e)
  {
    var viewModel = ViewModel;
    if (viewModel == null)
    {
      return;
    }

    if (e.ChangedButton == MouseButton.Middle)
    {
      if (ItemAt(e.OriginalSource as DependencyObject) is { } item)
      {
        viewModel.WheelClickCommand.Execute(item);
        e.Handled = true;
      }

      return;
    }

    viewModel.Window.MouseDownCommand.Execute(e);
  }

  private void SearchBox_OnLoaded(object sender, RoutedEventArgs e)
  {
    ViewModel?.Search.SearchBoxLoadedCommand.Execute(e);
  }

  private void SearchBox_OnKeyDown(object sender, KeyEventArgs e)
  {
    ViewModel?.Search.SearchBoxKeyDownCommand.Execute(e);
  }

  private void SearchPopup_OnLoaded(object sender, RoutedEventArgs e)
  {
    ViewModel?.Search.PopupLoadedCommand.Execute(e);
  }

  private void ItemsListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    ViewModel?.Selection.Changed.Execute(e);
  }

  /// <summary>
  /// A double click on an item opens it (a folder is navigated into, a file is opened).
  /// </summary>
  private void ItemsListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
  {
    if (e.ChangedButton != MouseButton.Left || ItemAt(e.OriginalSource as DependencyObject) is not { } item)
    {
      return;
    }

    ViewModel?.OpenCommand.Execute(item);
    e.Handled = true;
  }

  /// <summary>
  /// The selection's menu on an item, the folder's menu on empty space; no menu when the browser
  /// gives none.
  /// </summary>
  private void ItemsListView_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
  {
    var viewModel = ViewModel;
    if (viewModel == null || ItemsListView.ContextMenu == null)
    {
      e.Handled = true;
      return;
    }

    IEnumerable items = ItemAt(e.OriginalSource as DependencyObject) != null
      ? viewModel.FileContextMenuItems
      : viewModel.BrowserContextMenuItems;

    if (items == null)
    {
      e.Handled = true;
      return;
    }

    ItemsListView.ContextMenu.ItemsSource = items;
  }

  /// <summary>
  /// Selecting a folder in the tree opens it.
  /// </summary>
  private void TreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
  {
    var viewModel = ViewModel;
    if (viewModel == null || e.NewValue is not BrowserItemViewModel folder || folder == viewModel.Content.CurrentFolder)
    {
      return;
    }

    _ = viewModel.Navigation.Navigate(folder);
  }

  private static BrowserItemViewModel ItemAt(DependencyObject source)
  {
    var container = source as ListViewItem ?? (source == null ? null : GuiUtils.FindParent<ListViewItem>(source));
    return container?.DataContext as BrowserItemViewModel;
  }
}
