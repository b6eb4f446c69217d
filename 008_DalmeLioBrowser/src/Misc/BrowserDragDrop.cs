/*
 * Adds drag-and-drop to a Browser control through an attached property. Turning IsDragDropEnabled
 * on creates one handler object per browser, keeps it in a weak table and wires its mouse and drag
 * events. A left press on a list or tree item records a point. Moving past the system drag
 * distance packs the selected items as a view-model list and as a file-drop path, then runs
 * DoDragDrop. While a drag is over the window, one static adorner follows the cursor and a timer
 * watches for the cursor leaving the window. A drop starts a transfer into the folder under the
 * cursor or into the current folder; cancel, Escape, leaving the window and a completed drop all
 * share one cleanup step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Controls;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Misc;
using DalmeLio.Transfers.Services;
using NeatView.Misc;
using FileEntryBase = DalmeLio.Core.Models.FileEntryBase;
using DragEventArgs = System.Windows.DragEventArgs;
using ListView = System.Windows.Controls.ListView;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;
using TextBlock = System.Windows.Controls.TextBlock;
using TreeView = System.Windows.Controls.TreeView;
using TreeViewItem = System.Windows.Controls.TreeViewItem;

namespace DalmeLio.Browser.Misc
{
    public class BrowserDragDrop
    {
        /// <summary>
        /// Setting this to true on a Browser builds and wires a handler instance, and setting it to
        /// false unwires and forgets it; changes on any other element type are ignored.
        /// </summary>
        public static readonly DependencyProperty IsDragDropEnabledProperty = DependencyProperty.RegisterAttached("IsDragDropEnabled", typeof(bool), typeof(BrowserDragDrop), new PropertyMetadata(false, OnIsDragDropEnabled));
        /// <summary>
        /// Set to true on a list or tree item while a drag hovers a folder it could drop into, so
        /// item templates can show a highlight; drag leave and drop reset it to false.
        /// </summary>
        public static readonly DependencyProperty IsDropHighlightVisibleProperty = DependencyProperty.RegisterAttached("IsDropHighlightVisible", typeof(bool), typeof(BrowserDragDrop), new PropertyMetadata(false));

        /// <summary>
        /// Holds one handler per browser; the weak table does not keep a browser or its handler
        /// alive once nothing else references the browser.
        /// </summary>
        private static readonly ConditionalWeakTable<Controls.Browser, BrowserDragDrop> Instances = new ConditionalWeakTable<Controls.Browser, BrowserDragDrop>();
        /// <summary>
        /// Lock object for the drop step, shared by all instances like the preview.
        /// </summary>
        private static object scrollDetector = new object();
        /// <summary>
        /// Cursor-following preview for the current drag. It is static, so only one exists across
        /// all browsers, and a non-null value marks that the drag has entered this window, which
        /// the drop handler requires.
        /// </summary>
        private static OffsetAdorner filePreview;

        private readonly Controls.Browser browser;
        private readonly UIElement mainWindow;

        /// <summary>
        /// Created in AttachEventHandlers; while a preview is shown it ticks every 200 ms to run
        /// DragDetector.
        /// </summary>
        private DispatcherTimer scrollTimer;

        private ITransferService transferService;

        public ITransferService TransferService
        {
            get { return transferService; }
            set { transferService = value; }
        }

        /// <summary>
        /// Window-relative point of the last left press on an item; null means mouse movement
        /// cannot start a drag.
        /// </summary>
        private Point? mouseDownPoint;

        public BrowserDragDrop(Controls.Browser browser)
        {
            this.browser = browser;
            // The preview adorner and the hit tests use the main window's content, so
            // Application.Current.MainWindow must exist before an instance is made.
            mainWindow = (UIElement) Application.Current.MainWindow.Content;
        }

        public static bool GetIsDragDropEnabled(DependencyObject element)
        {
            return (bool) element.GetValue(IsDragDropEnabledProperty);
        }

        public static void SetIsDragDropEnabled(DependencyObject element, bool value)
        {
            element.SetValue(IsDragDropEnabledProperty, value);
        }

        private void DragDetector(object sender, EventArgs e)
        {
            // A timer tick carries no mouse position, so the cursor is read in screen coordinates
            // through Windows Forms and mapped into the window content.
            var mousePos = System.Windows.Forms.Control.MousePosition;
            var dropPos = mainWindow.PointFromScreen(new Point(mousePos.X, mousePos.Y));

            // No element under the cursor means it has left the window content, so the preview and
            // timer are dropped even though the system drag may go on.
            if (mainWindow.InputHitTest(dropPos) == null)
            {
                OnDragEventCanceled();
            }
        }

        private void OnDragEventCanceled()
        {
            // Runs on cancel, on leaving the window and after a drop; any exception during cleanup
            // is discarded.
            try
            {
                filePreview?.Detach();
                filePreview = null;
                mouseDownPoint = null;
                scrollTimer.Stop();
            }
            catch (Exception exception)
            {
            }
        }

        private void RealBrowserPreviewOnDragOver(object sender, DragEventArgs e)
        {
            // Despite the names, this resolves the drop target: the item under the cursor, or the
            // browser's current folder when the cursor is over empty space.
            var draggedItemControl = GuiUtils.FindParent<ListViewItem>((DependencyObject) e.OriginalSource) ?? (Control) GuiUtils.FindParent<TreeViewItem>((DependencyObject) e.OriginalSource);
            var sourceBrowserView = GuiUtils.FindParent<Controls.Browser>((DependencyObject) e.OriginalSource);
            if (sourceBrowserView == null)
                return;

            var sourceData = draggedItemControl?.DataContext as BrowserItemViewModel ?? ((BrowserViewModel) sourceBrowserView.DataContext).Content.CurrentFolder;

            // Move when every dragged item is on the same drive as the target, otherwise Copy;
            // drags from other programs carry no Serializable list, so they always show Copy.
            var fileCopyEffect = CheckIfSameDrive(e, sourceData) ? DragDropEffects.Move : DragDropEffects.Copy;

            // A folder target needs CanTransferInto; a file target is allowed because the drop
            // handler redirects it to the current folder; a null target shows None.
            if (sourceData != null && sourceData.IsDirectory && sourceData.CanTransferInto)
                e.Effects = fileCopyEffect;
            else if (sourceData != null && !sourceData.IsDirectory)
                e.Effects = fileCopyEffect;
            else
                e.Effects = DragDropEffects.None;

            e.Handled = true;
        }

        /// <summary>
        /// Returns true only when the data holds a non-empty list of browser items and
        /// NativeMethods.IsSameDrive holds between the target ID and each item's ID; a null target,
        /// a missing format or an empty list give false.
        /// </summary>
        private static bool CheckIfSameDrive(DragEventArgs e, BrowserItemViewModel sourceBrowserItem)
        {
            if (sourceBrowserItem == null)
                return false;

            if (!e.Data.GetFormats().Contains(DataFormats.Serializable))
            {
                return false;
            }

            var draggedItemsData = e.Data.GetData(DataFormats.Serializable) as List<BrowserItemViewModel>;

            return draggedItemsData != null && draggedItemsData.Count > 0 && draggedItemsData.All(x => NativeMethods.IsSameDrive(sourceBrowserItem.ID, x.ID));
        }


        /// <summary>
        /// Builds a fresh handler each time the value becomes true; Remove comes before Add because
        /// ConditionalWeakTable.Add throws when the key is already present.
        /// </summary>
        private static void OnIsDragDropEnabled(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var browser = d as Controls.Browser;
            if (browser == null || e.NewValue == e.OldValue)
                return;

            if ((bool) e.NewValue)
            {
                var imp = new BrowserDragDrop(browser).BuildUp(false);
                Instances.Remove(browser);
                Instances.Add(browser, imp);
                imp.AttachEventHandlers();
            }
            else
            {
                if (Instances.TryGetValue(browser, out var imp))
                {
                    Instances.Remove(browser);
                    imp.DetachEventHandlers();
                }
            }
        }

        /// <summary>
        /// Starts a drag once the press has moved far enough. Example: pressed at (100,50) and now
        /// at (103,58), the Y difference of 8 exceeds a vertical minimum of 4, so a drag begins.
        /// </summary>
        private void TreeViewPreviewOnMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // A move while a preview still exists ends that preview and starts nothing on this
                // move.
                if (filePreview != null)
                {
                    OnDragEventCanceled();
                    return;
                }

                if (mouseDownPoint == null)
                    return;

                // Uses the same coordinate space as the recorded press point, so the difference
                // between the two is meaningful.
                var mousePos = e.GetPosition(null);
                var diff = mouseDownPoint - mousePos;

                var draggedItemControl = GuiUtils.FindParent<ListViewItem>((DependencyObject) e.OriginalSource) ?? (Control) GuiUtils.FindParent<TreeViewItem>((DependencyObject) e.OriginalSource);
                if (draggedItemControl == null)
                    return;

                var draggedItemsControl = GuiUtils.FindParent<ListView>((DependencyObject) e.OriginalSource) ?? (Control) GuiUtils.FindParent<TreeView>((DependencyObject) e.OriginalSource);

                if ((e.LeftButton == MouseButtonState.Pressed) &&
                    (Math.Abs(diff.Value.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Value.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    List<BrowserItemViewModel> selectedDataItems = null;

                    // In a list the item under the cursor must be part of the selection, and then
                    // the whole selection is dragged.
                    if (draggedItemControl is ListViewItem)
                    {
                        var draggedItemsControl1 = (ListView) draggedItemsControl;
                        if (!draggedItemsControl1.SelectedItems.Contains(draggedItemControl.DataContext))
                            return;

                        selectedDataItems = draggedItemsControl1.SelectedItems.OfType<BrowserItemViewModel>().ToList();
                    }
                    else if (draggedItemControl is TreeViewItem && ((TreeView) draggedItemsControl).SelectedItem != null)
                    {
                        // In a tree only the selected node can be dragged, and it is dragged
                        // alone.
                        var draggedItemsControl1 = (TreeView) draggedItemsControl;
                        if (draggedItemsControl1.SelectedItem != draggedItemControl.DataContext)
                            return;

                        selectedDataItems = new List<BrowserItemViewModel> {draggedItemsControl1.SelectedItem as BrowserItemViewModel};
                    }

                    if (selectedDataItems == null || selectedDataItems.Count == 0)
                        return;

                    // Refused when no item allows dragging or when any item is a dialog item; a
                    // mix in which only some items allow dragging still proceeds.
                    if (selectedDataItems.All(x => !(x.AllowDrag)) || selectedDataItems.Any(x => x is BrowserDialogItemViewModel))
                        return;

                    // The list serves drops inside the app; the FileDrop entry holds one path from
                    // WinExplorerTransfer.RegisterDrop so targets that accept file drops get a
                    // path.
                    var data = new DataObject();
                    data.SetData(DataFormats.Serializable, selectedDataItems);
                    data.SetData(DataFormats.FileDrop, new string[] {WinExplorerTransfer.Instance.RegisterDrop(selectedDataItems, false)});

                    // DoDragDrop blocks until the drag ends; the drag-over, enter, leave, drop and
                    // QueryContinueDrag handlers run during this call.
                    DragDrop.DoDragDrop(browser, data, DragDropEffects.All);
                }
            }
            catch (Exception exception)
            {
            }
        }

        /// <summary>
        /// Highlights a folder item as a drop target unless it is one of the dragged items; file
        /// items are not highlighted.
        /// </summary>
        private void RealBrowserPreviewOnDragEnter(object sender, DragEventArgs e)
        {
            var draggedItemControl = GuiUtils.FindParent<ListViewItem>((DependencyObject) e.OriginalSource) ?? (Control) GuiUtils.FindParent<TreeViewItem>((DependencyObject) e.OriginalSource);
            if (draggedItemControl != null)
            {
                var targetData = (BrowserItemViewModel) draggedItemControl.DataContext;

                if (e.Data.GetData(DataFormats.Serializable) is List<BrowserItemViewModel> draggedData && draggedData.Contains(targetData))
                {
                }
                else if (targetData.IsDirectory)
                {
                    draggedItemControl.SetValue(IsDropHighlightVisibleProperty, true);
                }
            }
        }

        private void RealBrowserPreviewOnDragLeave(object sender, DragEventArgs e)
        {
            var draggedItemControl = GuiUtils.FindParent<ListViewItem>((DependencyObject) e.OriginalSource) ?? (Control) GuiUtils.FindParent<TreeViewItem>((DependencyObject) e.OriginalSource);
            if (draggedItemControl != null)
            {
                if ((bool) draggedItemControl.GetValue(IsDropHighlightVisibleProperty))
                {
                    draggedItemControl.SetValue(IsDropHighlightVisibleProperty, false);
                }
            }
        }

        /// <summary>
        /// Clears the highlight first, then resolves the target the same way the drag-over handler
        /// does.
        /// </summary>
        private void RealBrowserPreviewOnDrop(object sender, DragEventArgs e)
        {
            RealBrowserPreviewOnDragLeave(sender, e);

            BrowserItemViewModel targetData = null;
            var draggedItemControl = GuiUtils.FindParent<ListViewItem>((DependencyObject) e.OriginalSource) ?? (Control) GuiUtils.FindParent<TreeViewItem>((DependencyObject) e.OriginalSource);

            var targetDataControl = draggedItemControl;
            var targetBrowserView = GuiUtils.FindParent<Controls.Browser>((DependencyObject) e.OriginalSource);
            if (targetBrowserView == null)
                return;
            var browserViewModel = (BrowserViewModel) targetBrowserView.DataContext;
            if (targetDataControl != null)
                targetData = (BrowserItemViewModel) targetDataControl.DataContext;

            // Dropping onto a file or onto empty space targets the browser's current folder.
            if ((targetData == null || !targetData.IsDirectory))
                targetData = browserViewModel?.Content.CurrentFolder;

            // The drop acts only if this window saw the drag, which the existing preview shows.
            lock (scrollDetector)
            {
                if (filePreview == null)
                    return;

                // Browser items take priority over file paths when both formats are present, as
                // they are for drags started in this app.
                if (e.Data.GetFormats().Contains(DataFormats.Serializable))
                {
                    var draggedData = e.Data.GetData(DataFormats.Serializable) as List<BrowserItemViewModel>;
                    // A drop whose target is one of the dragged items is ignored.
                    if (draggedData != null && !draggedData.Contains(targetData))
                    {
                        // True when every item shares the target's drive; this flag goes to
                        // StartNew as its third argument and matches the Move effect shown during
                        // drag-over.
                        var allVolumesSame = draggedData.All(x => NativeMethods.IsSameDrive(targetData.ID, x.ID));
                        // A same-drive move is refused when the target folder cannot take
                        // transferred items.
                        if (allVolumesSame && !targetData.CanTransferInto)
                            return; // can't paste

                        if (browserViewModel != null)
                            TransferService.StartNew(draggedData.Select(x => x.Model).ToList(), targetData.Model, allVolumesSame, browserViewModel, false, null);
                    }
                }
                else if (e.Data.GetFormats().Contains(DataFormats.FileDrop))
                {
                    // Paths from other programs are turned into entries and always passed with
                    // false as the third argument, unlike the same-drive flag above.
                    var filePaths = (string[]) e.Data.GetData(DataFormats.FileDrop);
                    if (browserViewModel != null)
                    {
                        var draggedData = Utils.ConvertItemsFromFilePaths(filePaths);

                        TransferService.StartNew(draggedData, targetData.Model, false, browserViewModel, false, null);
                    }
                }

                OnDragEventCanceled();
            }
        }

        /// <summary>
        /// Only presses that land on a list or tree item arm a drag.
        /// </summary>
        private void TreeViewPreviewOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var draggedItemControl = GuiUtils.FindParent<ListViewItem>((DependencyObject) e.OriginalSource) ?? (Control) GuiUtils.FindParent<TreeViewItem>((DependencyObject) e.OriginalSource);
            if (draggedItemControl != null)
            {
                mouseDownPoint = e.GetPosition(null);
            }
        }

        /// <summary>
        /// Releasing the button disarms any drag that has not started.
        /// </summary>
        private void TreeViewPreviewOnMouseUp(object sender, MouseButtonEventArgs e)
        {
            mouseDownPoint = null;
        }

        /// <summary>
        /// QueryContinueDrag is taken from the main window content rather than the browser, and the
        /// timer that other handlers stop and start is created here.
        /// </summary>
        private void AttachEventHandlers()
        {
            browser.DragOver += RealBrowserPreviewOnDragOver;
            browser.PreviewDragEnter += RealBrowserPreviewOnDragEnter;
            browser.PreviewDragLeave += RealBrowserPreviewOnDragLeave;
            browser.PreviewDrop += RealBrowserPreviewOnDrop;

            browser.PreviewMouseLeftButtonDown += TreeViewPreviewOnMouseDown;
            browser.PreviewMouseLeftButtonUp += TreeViewPreviewOnMouseUp;
            browser.MouseMove += TreeViewPreviewOnMouseMove;

            browser.PreviewDragOver += OnPreviewDragOver;

            mainWindow.QueryContinueDrag += OnQueryContinueDrag;

            browser.Unloaded += OnDetach;
            browser.Loaded += OnLoaded;

            scrollTimer = new DispatcherTimer(DispatcherPriority.Background) {Interval = TimeSpan.FromMilliseconds(200)};
            scrollTimer.Tick += DragDetector;
        }

        /// <summary>
        /// On unload only the window subscription and the timer are dropped; browser events stay
        /// attached, so OnLoaded can restore the window subscription when the browser loads again.
        /// </summary>
        private void OnDetach(object sender, RoutedEventArgs e)
        {
            mainWindow.QueryContinueDrag -= OnQueryContinueDrag;

            scrollTimer?.Stop();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing first keeps a single subscription even when Loaded fires again without an
            // Unloaded in between.
            mainWindow.QueryContinueDrag -= OnQueryContinueDrag;
            mainWindow.QueryContinueDrag += OnQueryContinueDrag;
        }

        /// <summary>
        /// Undoes AttachEventHandlers; the timer is stopped and unhooked but kept.
        /// </summary>
        private void DetachEventHandlers()
        {
            browser.DragOver -= RealBrowserPreviewOnDragOver;
            browser.PreviewDragEnter -= RealBrowserPreviewOnDragEnter;
            browser.PreviewDragLeave -= RealBrowserPreviewOnDragLeave;
            browser.PreviewDrop -= RealBrowserPreviewOnDrop;

            browser.PreviewMouseLeftButtonDown -= TreeViewPreviewOnMouseDown;
            browser.PreviewMouseLeftButtonUp -= TreeViewPreviewOnMouseUp;
            browser.MouseMove -= TreeViewPreviewOnMouseMove;

            browser.PreviewDragOver -= OnPreviewDragOver;
            mainWindow.QueryContinueDrag -= OnQueryContinueDrag;

            browser.Unloaded -= OnDetach;
            browser.Loaded -= OnLoaded;

            if (scrollTimer != null)
            {
                scrollTimer.Stop();
                scrollTimer.Tick -= DragDetector;
            }
        }

        private void OnPreviewDragOver(object sender, DragEventArgs e)
        {
            // The preview is drawn shifted 100 up and 46 left of the cursor.
            Point currentPosition = e.GetPosition(mainWindow);
            currentPosition.Y -= 100;
            currentPosition.X -= 46;

            // Drags that carry neither format get no preview.
            if (!e.Data.GetFormats().Contains(DataFormats.FileDrop) && !e.Data.GetFormats().Contains(DataFormats.Serializable))
            {
                return;
            }

            // After the first drag-over only the offset changes, so the preview is built once per
            // drag.
            if (filePreview != null)
            {
                filePreview.SetOffset(currentPosition);
                filePreview.InvalidateVisual();
                return;
            }

            BrowserItemViewModel dataItem = null;
            var dataItemCount = 0;
            if (e.Data.GetFormats().Contains(DataFormats.Serializable))
            {
                var items = (List<BrowserItemViewModel>) e.Data.GetData(DataFormats.Serializable);
                // More than one item shows a count preview, and a single item shows that item.
                if (items.Count > 1)
                {
                    dataItemCount = items.Count;
                }
                else
                {
                    dataItem = items.Single();
                }
            }
            else if (e.Data.GetFormats().Contains(DataFormats.FileDrop))
            {
                var items = (string[]) e.Data.GetData(DataFormats.FileDrop);
                if (items.Length > 1)
                {
                    dataItemCount = items.Length;
                }
                else
                {
                    var fileOrFolderPath = items.Single();
                    var isDirectory = Directory.Exists(fileOrFolderPath);

                    // A single outside path is wrapped in a local-account file entry whose ID and
                    // Name are both the full path; Directory.Exists decides between folder and
                    // file.
                    var itemEntry = ApiProvider.GetApi(AccountsProvider.Instance.LocalAccount).CreateFileEntry();
                    itemEntry.ID = fileOrFolderPath;
                    itemEntry.Name = fileOrFolderPath;
                    itemEntry.IsDirectory = isDirectory;
                    itemEntry.Type = isDirectory ? StorageEntryType.Directory : StorageEntryType.File;

                    dataItem = BrowserItem.Create(itemEntry);
                }
            }

            if (dataItem is BrowserDialogItemViewModel)
                return;

            // Creating the adorner marks the drag as seen by this window and starts the timer that
            // watches for the cursor leaving it.
            var preview = dataItem != null ? new FileDragPreview(dataItem) : new FileDragPreview(dataItemCount);

            filePreview = new OffsetAdorner(mainWindow, preview);

            scrollTimer.Start();
        }

        /// <summary>
        /// Raised on the window during the drag loop; cancel or Escape clears the preview, the
        /// press point and the timer.
        /// </summary>
        private void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (e.Action == DragAction.Cancel || e.EscapePressed)
            {
                OnDragEventCanceled();
            }
        }
    }
}
