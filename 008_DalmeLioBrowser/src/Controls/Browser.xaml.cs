/*
 * Code-behind for the browser control. It makes the given BrowserViewModel its DataContext, hooks
 * that view-model's window OnInitialized, and saves the tree column width after a splitter drag.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Settings;
using DalmeLio.Core.Base;
using NeatView.Controls;
using NeatView.Misc;

namespace DalmeLio.Browser.Controls;

public partial class Browser
{
  public const double SplitViewSplitterWidth = 12;

  private readonly SettingsBrowser _settings;

  public Browser(BrowserViewModel viewModel)
  {
    DataContext = viewModel;
    _settings = SettingsProvider.Instance.GetSettings<SettingsBrowser>();
    // Subscribed before InitializeComponent so the handler is in place when the Initialized event
    // fires.
    Initialized += viewModel.Window.OnInitialized;
    InitializeComponent();
  }

  // remember tree view's width from resize operation
  [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
  private void GridSplitter_OnDragCompleted(object sender, DragCompletedEventArgs e)
  {
    // Stores the actual rendered width of the column.
    _settings.TreeViewWidth = TreeViewColumn.ActualWidth;
  }
}
