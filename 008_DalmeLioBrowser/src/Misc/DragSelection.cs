/*
 * Turns a ListBox's Enabled attached property into rubber-band selection, with one DragSelection
 * per ListBox kept in a weak table. A left press on empty space inside the scroll content
 * presenter captures the mouse. It records the start point, clears the selection unless Ctrl or
 * Shift is held, and switches on the adorner and auto-scroller. Each later move stores the end
 * point, rebuilds the rectangle and feeds it to both the adorner and the selection state. A
 * button-up, or a move with the button already released, ends the drag through Reset. The
 * mouseSelectionEnding flag and the two points are the state shared by these handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using NeatView.Misc;
using static DalmeLio.Browser.Misc.LiteralConstants;

namespace DalmeLio.Browser.Misc;

/// <summary>
/// Provides drag selection functionality for a <see cref="ListBox"/>.
/// </summary>
public partial class DragSelection
{
    /// <summary>
    /// Identifies the Enabled attached property.
    /// </summary>
    public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached(
        enabledString, typeof(bool), typeof(DragSelection),
        new UIPropertyMetadata(false, EnabledChanged));

    /// <summary>
    /// ConditionalWeakTable does not keep a ListBox alive, and each entry's DragSelection lives
    /// only as long as its ListBox, so no unhook is needed when a list is discarded.
    /// </summary>
    private static readonly ConditionalWeakTable<ListBox, DragSelection> DragSelections =
        new ConditionalWeakTable<ListBox, DragSelection>();

    private readonly ListBox listBox;
    private bool isMouseDown;
    private AutoScroller autoScroller;
    /// <summary>
    /// Drag end point in scrollContentPresenter coordinates, the same space as
    /// shiftSelectStartPoint, refreshed on every move while a drag is active.
    /// </summary>
    private Point mouseSelectionEndMousePoint;
    /// <summary>
    /// True from a successful capture until the drag ends; the move and button-up handlers do
    /// nothing while it is false.
    /// </summary>
    private bool mouseSelectionEnding;
    private ScrollContentPresenter scrollContentPresenter;
    private SelectionAdorner selectionAdorner;
    private SelectionState selectionState;

    // When holding the ctrl or shift key we may be adding to the selection rather
    // than discarding it and selecting a new range.
    private Point shiftSelectStartPoint;

    /// <summary>
    /// Instantiates a new instance of the <see cref="DragSelection"/> class.
    /// </summary>
    /// <param name="listBox">The <see cref="ListBox"/> to attach the drag selection to.</param>
    private DragSelection(ListBox listBox)
    {
        this.listBox = listBox;

        // The subscription comes first so setup still runs if the list loads later; the async
        // handler detaches itself only once setup reports success, so a failed attempt retries on
        // the next Loaded.
        this.listBox.Loaded += ListBoxLoaded;

        if (this.listBox.IsLoaded)
        {
            // An already-loaded list may not raise Loaded again, so setup is started straight
            // away.
            ListBoxLoaded();
        }
    }

    /// <summary>
    /// Gets the Enabled property on the specified object.
    /// </summary>
    /// <param name="obj">The object to get the property value from.</param>
    /// <returns>True if the Enabled property is true, otherwise False.</returns>
    public static bool GetEnabled(DependencyObject obj)
    {
        return (bool) obj.GetValue(EnabledProperty);
    }

    /// <summary>
    /// Sets the Enabled property on the specified object.
    /// </summary>
    /// <param name="obj">The object to set the Enabled attached property on.</param>
    /// <param name="value">The value to set the Enabled property to.</param>
    public static void SetEnabled(DependencyObject obj, bool value)
    {
        obj.SetValue(EnabledProperty, value);
    }

    private static void EnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ListBox listBox)
        {
            if ((bool) e.NewValue)
            {
                // Drag selection requires the ListBox selection mode is set to Extended.
                if (listBox.SelectionMode == SelectionMode.Single)
                {
                    listBox.SelectionMode = SelectionMode.Extended;
                }

                // ConditionalWeakTable.Add throws if the key is already present, so any older
                // entry for this ListBox is dropped first.
                DragSelections.Remove(listBox);
                DragSelections.Add(listBox, new DragSelection(listBox));
            }
            else if (DragSelections.TryGetValue(listBox, out var dragSelection))
            {
                DragSelections.Remove(listBox);
                // The entry is removed before Disable, so a later re-enable creates a fresh
                // instance instead of reusing this one.
                dragSelection.Disable();
            }
        }
    }

    private void Disable()
    {
        isMouseDown = false;

        // Reset runs before the handlers are detached so the adorner and auto-scroller are left
        // switched off.
        Reset();
        listBox.PreviewMouseLeftButtonDown -= ListBoxPreviewLeftButtonDown;
        listBox.PreviewMouseLeftButtonUp -= ListBoxMouseButtonUp;
        listBox.PreviewMouseMove -= ListBoxMouseMove;

        // autoScroller stays null if the list never finished setup, hence the guard before
        // Dispose.
        if (autoScroller != null)
        {
            autoScroller.Dispose();
        }
    }

    private async void ListBoxLoaded(object sender, RoutedEventArgs e)
    {
        if (await ListBoxLoaded())
        {
            listBox.Loaded -= ListBoxLoaded;
        }
    }

    /// <summary>
    /// Forwards the offsets carried by the auto-scroller's event to the selection state, then
    /// rebuilds the rectangle so the overlay and selection follow the scrolled content.
    /// </summary>
    private void OnShiftSelecting(object sender, OffsetEventArgs e)
    {
        selectionState.UpdateSelection(e.GetX(), e.GetY());
        SetSelectionRectangles();
    }

    private void ListBoxMouseButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Acts only while a drag is active, releasing the capture that CaptureMouse gave the
        // presenter.
        if (mouseSelectionEnding)
        {
            mouseSelectionEnding = false;
            scrollContentPresenter.ReleaseMouseCapture();
            Reset();
        }
    }

    private void ListBoxMouseMove(object sender, MouseEventArgs e)
    {
        // Ends the drag when the left button is no longer held even though no button-up was
        // handled, so mouseSelectionEnding cannot stay true after the press is over.
        if (e.LeftButton == MouseButtonState.Released)
        {
            mouseSelectionEnding = false;
            scrollContentPresenter.ReleaseMouseCapture();
            Reset();
        }

        if (!mouseSelectionEnding)
        {
            return;
        }

        // The position is taken relative to the presenter so it can be compared directly with the
        // start point.
        mouseSelectionEndMousePoint = e.GetPosition(scrollContentPresenter);
        autoScroller.UpdateMouseEndPoint(mouseSelectionEndMousePoint);

        SetSelectionRectangles();
    }

    /// <summary>
    /// This runs as a Preview handler, ahead of the ListBox's own click handling. Any exception is
    /// swallowed, which leaves the click with its normal behaviour and no drag.
    /// </summary>
    private void ListBoxPreviewLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            if (!IsListBoxScrollable())
            {
                return;
            }

            var mousePosition = e.GetPosition(scrollContentPresenter);
            // A drag starts only when the click hit the ScrollViewer itself, not an item, and lies
            // inside the presenter's bounds. With a 300x200 presenter, a click at (310, 50) fails
            // X < 300 and is ignored.
            if (e.OriginalSource is ScrollViewer && mousePosition.X >= 0 &&
                mousePosition.X < scrollContentPresenter.ActualWidth && mousePosition.Y >= 0 &&
                mousePosition.Y < scrollContentPresenter.ActualHeight)
            {
                mouseSelectionEnding = CaptureMouse(e);

                if (mouseSelectionEnding)
                {
                    BeginDragSelection(mousePosition);
                }
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Re-raises a MouseDown on the element under the pointer. If the ListBox has not taken capture
    /// in response, it returns false and the drag is abandoned. Otherwise, or when nothing was hit,
    /// it moves capture to the presenter and returns that result.
    /// </summary>
    private bool CaptureMouse(MouseButtonEventArgs e)
    {
        var point = e.GetPosition(scrollContentPresenter);
        // The cast yields null when nothing is hit or the hit is not a UIElement; the re-raise is
        // then skipped and capture is tried directly.
        var element = scrollContentPresenter.InputHitTest(point) as UIElement;

        if (element != null)
        {
            var mouseButtonEventArgs = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp,
                MouseButton.Left, e.StylusDevice)
            {
                RoutedEvent = Mouse.MouseDownEvent,
                Source = e.Source
            };
            element.RaiseEvent(mouseButtonEventArgs);

            if (!ReferenceEquals(Mouse.Captured, listBox))
            {
                return false;
            }
        }

        return scrollContentPresenter.CaptureMouse();
    }

    /// <summary>
    /// Reset only switches the visuals off and leaves the stored points untouched; they are
    /// overwritten at the next BeginDragSelection.
    /// </summary>
    private void Reset()
    {
        if (selectionAdorner != null)
        {
            selectionAdorner.IsEnabled = false;
        }

        if (autoScroller != null)
        {
            autoScroller.IsEnabled = false;
        }
    }

    private void BeginDragSelection(Point mousePosition)
    {
        listBox.Focus();
        // Start and end are set equal, so the first rectangle has zero size at the click point.
        shiftSelectStartPoint = mousePosition;
        mouseSelectionEndMousePoint = mousePosition;

        // With Ctrl or Shift held, the existing selection is kept and the drag adds to it; with
        // neither held, it is cleared first.
        if ((Keyboard.Modifiers & ModifierKeys.Control) == 0 &&
            (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
        {
            listBox.SelectedItems.Clear();
        }

        selectionState.UpdateSelection();

        SetSelectionRectangles();
        // The adorner and scroller are enabled only after the rectangle is set, so the first
        // render draws the current rectangle rather than a stale one.
        selectionAdorner.IsEnabled = true;
        autoScroller.IsEnabled = true;
    }

    private void SetSelectionRectangles()
    {
        var startPoint = this.autoScroller.TranslatePoint(this.shiftSelectStartPoint);
        var endPoint = this.mouseSelectionEndMousePoint;

        // The corners are normalised so dragging in any direction gives a positive size. With a
        // start of (100, 80) and an end of (40, 120), the result is left 40, top 80, width 60,
        // height 40.
        var left = Math.Min(startPoint.X, endPoint.X);
        var top = Math.Min(startPoint.Y, endPoint.Y);
        var width = Math.Abs(endPoint.X - startPoint.X);
        var height = Math.Abs(endPoint.Y - startPoint.Y);
        var mouseSelectionRectangle = new Rect(left, top, width, height);

        // The adorner gets the rectangle in presenter coordinates, while the selection state below
        // gets it in ListBox coordinates.
        this.selectionAdorner.Update(mouseSelectionRectangle);

        // Both corners are translated separately; Rect(Point, Point) would normalise them again if
        // the transform flipped their order.
        var start = this.scrollContentPresenter.TranslatePoint(mouseSelectionRectangle.TopLeft, this.listBox);
        var end = this.scrollContentPresenter.TranslatePoint(mouseSelectionRectangle.BottomRight, this.listBox);
        this.selectionState.UpdateSelection(new Rect(start, end));
    }

    /// <summary>
    /// Despite its name, this does a breadth-first search of the descendants of obj, obj included.
    /// It returns the shallowest match of type T, or null when there is none.
    /// </summary>
    private static T GetVisualParent<T>(DependencyObject obj) where T : class
    {
        var queue = new Queue<DependencyObject>();

        queue.Enqueue(obj);
        while (queue.Count > 0)
        {
            var source = queue.Dequeue();
            if (source is T result)
            {
                return result;
            }

            var childrenCount = VisualTreeHelper.GetChildrenCount(source);
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(source, i);
                queue.Enqueue(child);
            }
        }

        return default;
    }

    private sealed partial class AutoScroller
    {
        private readonly ItemsControl itemsControl;
        private readonly ScrollContentPresenter scrollContentPresenter;
        private readonly ScrollViewer scrollViewer;
        private readonly DispatcherTimer timer = new DispatcherTimer();
        private bool _isEnabled;
        private Point oldPoint;
        private Point shiftSelectEnd;
        private EventHandler<OffsetEventArgs> offsetChanged;

        private AutoScroller(ItemsControl itemsControl, ScrollViewer scrollViewer,
            ScrollContentPresenter scrollContentPresenter)
        {
            this.itemsControl = itemsControl;
            this.scrollViewer = scrollViewer;
            this.scrollContentPresenter = scrollContentPresenter;
            // Scroll changes and timer ticks share one handler, so scrolling by the user or by the
            // timer goes through the same path.
            this.scrollViewer.ScrollChanged += ItemsControlScrolled;
            timer.Tick += ItemsControlScrolled;
            timer.Interval = TimeSpan.FromMilliseconds(GetTimerInterval());
        }

        /// <summary>
        /// Any change, on or off, turns the timer off and clears shiftSelectEnd; enabling does not
        /// start the timer here.
        /// </summary>
        public bool IsEnabled
        {
            get => this._isEnabled;
            set
            {
                if (this._isEnabled == value)
                {
                    return;
                }

                this._isEnabled = value;
                timer.IsEnabled = false;
                shiftSelectEnd = default;
            }
        }
    }

    private sealed partial class OffsetEventArgs : EventArgs
    {
        /// <summary>
        /// Both offsets are fixed at construction, so a handler cannot change them for later
        /// subscribers.
        /// </summary>
        private readonly double _x;
        private readonly double _y;

        public OffsetEventArgs(double x, double y)
        {
            _x = x;
            _y = y;
        }
    }

    private sealed partial class SelectionState
    {
        private readonly ItemsControl itemsControl;

        private Rect selectionRectangle;

        public SelectionState(ItemsControl itemsControl)
        {
            this.itemsControl = itemsControl ?? throw new ArgumentNullException(nameof(itemsControl));
        }
    }

    private sealed partial class SelectionAdorner : Adorner
    {
        /// <summary>
        /// The brushes and pens are static and frozen, so one instance is shared across every
        /// adorner and render.
        /// </summary>
        private static readonly SolidColorBrush adornerBackground =
            MakeFrozenSolidColorBrush(adornerBackgroundString);

        private static readonly Pen adornerPen = MakeFrozenPen(adornerPenString);

        private static readonly SolidColorBrush adornerBackgroundLight = MakeFrozenSolidColorBrush(
            adornerBackgroundLightString);

        private static readonly Pen adornerPenLight = MakeFrozenPen(adornerPenLightString);

        private Rect selectionRectangle;

        public SelectionAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // Hit testing is off so the overlay never takes mouse input from the list underneath.
            IsHitTestVisible = false;
            IsEnabledChanged += SelectionAdornerIsEnabledChanged;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // A disabled adorner draws nothing, which is how Reset hides the rectangle.
            if (!IsEnabled)
            {
                return;
            }

            // Guidelines half a pixel past each edge snap the pen to device pixels; a left edge of
            // 10 gets a guideline at 10.5.
            var borderAdjustment = new[] { SelectionRectangle.Left + 0.5, SelectionRectangle.Right + 0.5 };
            var borderAdjustment2 = new[] { SelectionRectangle.Top + 0.5, SelectionRectangle.Bottom + 0.5 };
            dc.PushGuidelineSet(new GuidelineSet(borderAdjustment, borderAdjustment2));

            // A light skin uses the brush and pen without the Light suffix, and any other skin
            // uses the Light pair.
            if (AppSkin.Current.IsLight)
            {
                dc.DrawRectangle(adornerBackground, adornerPen, SelectionRectangle);
            }
            else
            {
                dc.DrawRectangle(adornerBackgroundLight, adornerPenLight, SelectionRectangle);
            }
        }
    }
}
