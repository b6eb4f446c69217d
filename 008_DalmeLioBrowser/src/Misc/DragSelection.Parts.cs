using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace DalmeLio.Browser.Misc;

public partial class DragSelection
{
    /// <summary>
    /// Sets up the drag selection once the list's template is in place: the adorner that draws the
    /// rectangle over the ScrollContentPresenter, the selection state, the auto-scroller and the
    /// mouse handlers. False when the template has no presenter yet, so the next Loaded tries again.
    /// </summary>
    private async Task<bool> ListBoxLoaded()
    {
        // Lets the layout pass that follows Loaded build the template first.
        await listBox.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Loaded);

        if (scrollContentPresenter != null)
        {
            return true;
        }

        var presenter = GetVisualParent<ScrollContentPresenter>(listBox);
        var scrollViewer = GetVisualParent<ScrollViewer>(listBox);
        if (presenter == null || scrollViewer == null)
        {
            return false;
        }

        var adornerLayer = AdornerLayer.GetAdornerLayer(presenter);
        if (adornerLayer == null)
        {
            return false;
        }

        scrollContentPresenter = presenter;
        selectionAdorner = new SelectionAdorner(presenter);
        adornerLayer.Add(selectionAdorner);
        selectionState = new SelectionState(listBox);
        autoScroller = AutoScroller.Create(listBox, scrollViewer, presenter);
        autoScroller.OffsetChanged += OnShiftSelecting;

        listBox.PreviewMouseLeftButtonDown += ListBoxPreviewLeftButtonDown;
        listBox.PreviewMouseLeftButtonUp += ListBoxMouseButtonUp;
        listBox.PreviewMouseMove += ListBoxMouseMove;
        return true;
    }

    /// <summary>
    /// A drag can start only once ListBoxLoaded has found the presenter and made its helpers.
    /// </summary>
    private bool IsListBoxScrollable()
    {
        return scrollContentPresenter != null && autoScroller != null && selectionState != null &&
               selectionAdorner != null;
    }

    private static SolidColorBrush MakeFrozenSolidColorBrush(string color)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        brush.Freeze();
        return brush;
    }

    private static Pen MakeFrozenPen(string color)
    {
        var pen = new Pen(MakeFrozenSolidColorBrush(color), 1);
        pen.Freeze();
        return pen;
    }

    /// <summary>
    /// Scrolls the list while the mouse is dragged beyond its edges and reports how far the content
    /// has moved since the drag began, so the start corner of the rectangle moves with it.
    /// </summary>
    private sealed partial class AutoScroller : IDisposable
    {
        /// <summary>
        /// Raised during a drag whenever the content scrolls, with the distance since the drag
        /// began.
        /// </summary>
        public event EventHandler<OffsetEventArgs> OffsetChanged
        {
            add => offsetChanged += value;
            remove => offsetChanged -= value;
        }

        public static AutoScroller Create(ItemsControl itemsControl, ScrollViewer scrollViewer,
            ScrollContentPresenter scrollContentPresenter)
        {
            return new AutoScroller(itemsControl, scrollViewer, scrollContentPresenter);
        }

        private Point CurrentOffset => new Point(scrollViewer.HorizontalOffset, scrollViewer.VerticalOffset);

        /// <summary>
        /// Scrolls at the pace of a held scroll-bar arrow.
        /// </summary>
        private static int GetTimerInterval()
        {
            // KeyboardSpeed runs from 0 (about 2.5 repeats a second) to 31 (about 30 a second).
            var repeatsPerSecond = 2.5 + SystemParameters.KeyboardSpeed * (27.5 / 31);
            return (int)(1000 / repeatsPerSecond);
        }

        /// <summary>
        /// Moves a point taken at the start of the drag by the distance the content has scrolled
        /// since. Before a drag the current offset becomes the reference and the point is returned
        /// as it is.
        /// </summary>
        public Point TranslatePoint(Point point)
        {
            if (!IsEnabled)
            {
                oldPoint = CurrentOffset;
                return point;
            }

            var offset = CurrentOffset;
            return new Point(point.X - (offset.X - oldPoint.X), point.Y - (offset.Y - oldPoint.Y));
        }

        /// <summary>
        /// Records where the mouse is; the timer scrolls while it is outside the presenter.
        /// </summary>
        public void UpdateMouseEndPoint(Point point)
        {
            shiftSelectEnd = point;
            var outside = point.X < 0 || point.Y < 0 ||
                          point.X > scrollContentPresenter.ActualWidth ||
                          point.Y > scrollContentPresenter.ActualHeight;
            timer.IsEnabled = IsEnabled && outside;
        }

        /// <summary>
        /// Timer ticks scroll one line towards the mouse; scroll changes during a drag are reported
        /// through OffsetChanged. Outside a drag the current offset is only remembered.
        /// </summary>
        private void ItemsControlScrolled(object sender, EventArgs e)
        {
            if (!IsEnabled)
            {
                oldPoint = CurrentOffset;
                return;
            }

            if (ReferenceEquals(sender, timer))
            {
                if (shiftSelectEnd.Y < 0)
                    scrollViewer.LineUp();
                else if (shiftSelectEnd.Y > scrollContentPresenter.ActualHeight)
                    scrollViewer.LineDown();

                if (shiftSelectEnd.X < 0)
                    scrollViewer.LineLeft();
                else if (shiftSelectEnd.X > scrollContentPresenter.ActualWidth)
                    scrollViewer.LineRight();
                return;
            }

            var offset = CurrentOffset;
            offsetChanged?.Invoke(this, new OffsetEventArgs(offset.X - oldPoint.X, offset.Y - oldPoint.Y));
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Tick -= ItemsControlScrolled;
            scrollViewer.ScrollChanged -= ItemsControlScrolled;
            offsetChanged = null;
        }
    }

    /// <summary>
    /// The distance the content has scrolled since the drag began.
    /// </summary>
    private sealed partial class OffsetEventArgs
    {
        public double GetX() => _x;

        public double GetY() => _y;
    }

    /// <summary>
    /// Selects the items under the rectangle. Items that were selected when the drag began (kept
    /// with Ctrl or Shift) stay selected.
    /// </summary>
    private sealed partial class SelectionState
    {
        private readonly HashSet<object> initiallySelected = new HashSet<object>();

        /// <summary>
        /// Starts a drag: remembers the current selection and clears the rectangle.
        /// </summary>
        public void UpdateSelection()
        {
            initiallySelected.Clear();
            if (itemsControl is ListBox listBox)
            {
                foreach (var item in listBox.SelectedItems)
                    initiallySelected.Add(item);
            }

            selectionRectangle = Rect.Empty;
        }

        /// <summary>
        /// The content scrolled: the rectangle (in list coordinates) moves with it.
        /// </summary>
        public void UpdateSelection(double scrolledX, double scrolledY)
        {
            if (selectionRectangle.IsEmpty)
                return;

            var moved = selectionRectangle;
            moved.Offset(-scrolledX, -scrolledY);
            UpdateSelection(moved);
        }

        /// <summary>
        /// Selects every realized item whose bounds meet <paramref name="area"/> (list
        /// coordinates) and unselects the others that were not selected before the drag.
        /// </summary>
        public void UpdateSelection(Rect area)
        {
            selectionRectangle = area;
            if (itemsControl is not ListBox listBox)
                return;

            foreach (var item in itemsControl.Items.Cast<object>().ToList())
            {
                if (itemsControl.ItemContainerGenerator.ContainerFromItem(item) is not FrameworkElement container ||
                    !container.IsVisible)
                {
                    continue;
                }

                Rect bounds;
                try
                {
                    bounds = container.TransformToAncestor(itemsControl)
                        .TransformBounds(new Rect(0, 0, container.ActualWidth, container.ActualHeight));
                }
                catch (InvalidOperationException)
                {
                    continue;
                }

                var isSelected = listBox.SelectedItems.Contains(item);
                if (area.IntersectsWith(bounds))
                {
                    if (!isSelected)
                        listBox.SelectedItems.Add(item);
                }
                else if (isSelected && !initiallySelected.Contains(item))
                {
                    listBox.SelectedItems.Remove(item);
                }
            }
        }
    }

    /// <summary>
    /// Draws the selection rectangle over the list while enabled.
    /// </summary>
    private sealed partial class SelectionAdorner
    {
        public Rect SelectionRectangle => selectionRectangle;

        public void Update(Rect rectangle)
        {
            selectionRectangle = rectangle;
            InvalidateVisual();
        }

        private void SelectionAdornerIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InvalidateVisual();
        }
    }
}
