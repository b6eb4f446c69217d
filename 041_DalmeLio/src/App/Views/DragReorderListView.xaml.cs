/*
 * Lets the user reorder list items by dragging them with the mouse, and the list updates live
 * while the drag is in progress. A left-button press records the start point and the item under
 * it. The move handler starts a drag once the pointer passes the system drag threshold. Each later
 * move shifts the dragged item to the index of whatever item is under the pointer, while an
 * adorner draws a snapshot of it under the cursor. Releasing the button or leaving the list ends
 * the drag, clears all state and releases mouse capture.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Views
{
    public partial class DragReorderListView : UserControl
    {
        Point _dragStartPoint;
        bool _isDragging;
        /// <summary>
        /// This holds the data item, not its ListBoxItem container, so it still identifies the same
        /// object after the list has been reordered.
        /// </summary>
        object _draggedItem;
        DragAdorner _dragAdorner;

        public DragReorderListView(AccountOrderDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();

            ItemList.PreviewMouseLeftButtonDown += List_PreviewMouseLeftButtonDown;
            ItemList.MouseMove += List_PreviewMouseMove;
            ItemList.PreviewMouseLeftButtonUp += List_PreviewMouseLeftButtonUp;
            ItemList.MouseLeave += List_MouseLeave;
        }

        private void List_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStartPoint = e.GetPosition(ItemList);

            var item = FindListBoxItem(e.GetPosition(ItemList));

            // A press outside any item leaves this unset, so the move handler ignores the gesture.
            // StopDrag clears it on every release.
            if (item != null)
                _draggedItem = item.Content;
        }

        private void List_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || _draggedItem == null)
                return;

            if (!_isDragging)
            {
                var pos = e.GetPosition(ItemList);

                // Either axis exceeding the system minimum starts the drag, so small jitter during
                // a click does not reorder anything.
                if (Math.Abs(pos.X - _dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(pos.Y - _dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    StartDrag();
                }
            }

            if (_isDragging)
            {
                var currentPos = e.GetPosition(ItemList);

                _dragAdorner?.UpdatePosition(currentPos);

                var item = FindListBoxItem(currentPos);

                // Comparing against the dragged item stops it from being moved onto itself while
                // the pointer stays over its own slot.
                if (item != null && item.Content != _draggedItem)
                {
                    var target = item.Content;
                    MoveItem(target);
                }
            }
        }

        void List_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            StopDrag();
        }

        void List_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_isDragging)
                StopDrag();
        }

        void StartDrag()
        {
            _isDragging = true;
            // Capturing the mouse keeps move and release events coming to the list while the
            // pointer is outside its items.
            ItemList.CaptureMouse();

            var item = GetListBoxItem(_draggedItem);

            // Without a generated container or an adorner layer, the drag still reorders items but
            // shows no floating snapshot.
            if (item == null)
                return;

            var layer = AdornerLayer.GetAdornerLayer(ItemList);

            if (layer == null)
                return;

            _dragAdorner = new DragAdorner(ItemList, item);
            layer.Add(_dragAdorner);
        }

        void StopDrag()
        {
            if (_isDragging)
            {
                var layer = AdornerLayer.GetAdornerLayer(ItemList);

                if (layer != null && _dragAdorner != null)
                {
                    layer.Remove(_dragAdorner);
                    _dragAdorner = null;
                }

                ItemList?.ReleaseMouseCapture();

                _isDragging = false;
            }

            // These are reset even when no drag started, so a plain click does not leave a stale
            // item for the next mouse move.
            _draggedItem = null;
            _dragStartPoint = default;
        }

        /// <summary>
        /// The item is removed, then inserted at the target's original index. Example: with [A,B,C]
        /// and A dragged onto C, old index 0 and new index 2 give [B,C] and then [B,C,A]. Dragging
        /// C onto A gives [C,A,B].
        /// </summary>
        void MoveItem(object target)
        {
            if (ItemList.ItemsSource != null)
            {
                var list = ItemList.ItemsSource as IList;

                // A bound source must be a growable, writable IList, and anything else is left
                // untouched.
                if (list == null || list.IsReadOnly || list.IsFixedSize)
                    return;

                var oldIndex = list.IndexOf(_draggedItem);
                var newIndex = list.IndexOf(target);

                if (oldIndex >= 0 && newIndex >= 0 && oldIndex != newIndex)
                {
                    list.RemoveAt(oldIndex);
                    list.Insert(newIndex, _draggedItem);
                }
            }
            else
            {
                var items = ItemList.Items;
                var oldIndex = items.IndexOf(_draggedItem);
                var newIndex = items.IndexOf(target);

                if (oldIndex >= 0 && newIndex >= 0 && oldIndex != newIndex)
                {
                    items.RemoveAt(oldIndex);
                    items.Insert(newIndex, _draggedItem);
                }
            }
        }

        ListBoxItem GetListBoxItem(object item)
        {
            // Returns null when no container exists for the item, for example when the item is not
            // currently generated.
            return ItemList?.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
        }

        /// <summary>
        /// Walks up the visual tree starting from the element itself and returns the first element
        /// of type T, or null at the root.
        /// </summary>
        static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null)
            {
                if (child is T correctlyTyped)
                    return correctlyTyped;

                child = VisualTreeHelper.GetParent(child);
            }

            return null;
        }

        private partial class DragAdorner : Adorner
        {
            private readonly VisualBrush _brush;
            private readonly Brush _borderBrush;
            private Point _currentPos;
            private readonly Size _size;

            public DragAdorner(UIElement adornerElement, UIElement item)
                : base(adornerElement)
            {
                // The adorner does not take hit tests, so it does not block the mouse input the
                // list uses to find the item under the pointer.
                IsHitTestVisible = false;

                // The VisualBrush paints the live container visual, and Stretch.None keeps it at
                // its natural size.
                _brush = new VisualBrush(item) { Opacity = 1, Stretch = Stretch.None };
                _size = item.RenderSize;

                _borderBrush = Application.Current.Resources["DarkBase"] as Brush;
            }

            protected override void OnRender(DrawingContext dc)
            {
                // The rectangle is centred on the pointer. Example: a 200×40 item at pointer
                // (100,50) is drawn from (0,30) with size 200×40.
                var rect = new Rect(
                    _currentPos.X - _size.Width / 2,
                    _currentPos.Y - _size.Height / 2,
                    _size.Width,
                    _size.Height
                    );

                // The resource brush fills the rounded shape behind the snapshot. If the resource
                // is missing or is not a Brush, only the snapshot is drawn.
                if (_borderBrush != null)
                    dc.DrawRoundedRectangle(_borderBrush, null, rect, 10, 10);

                dc.DrawRoundedRectangle(_brush, null, rect, 10, 10);
            }
        }
    }
}
