/*
 * Lays out tiles of one size in wrapping rows and acts as its own vertical scroller through
 * IScrollInfo. When virtualization is on, it creates containers through the ItemContainerGenerator
 * only for the rows in view. The tile size is measured once from the first item and cached until
 * the items are reset or the children are cleared. Every layout step follows from that size: tiles
 * per row from the width, the extent from the row count, and the realized index range from the
 * vertical offset. A vertical offset change triggers a new measure so the rows coming into view
 * get containers, while a horizontal change only arranges again.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace NeatView.Controls
{
    /// <summary>
    /// Items panel of the browser's tile view: tiles of one size (the first tile's) in rows that
    /// wrap, scrolled vertically. While the items control virtualizes
    /// (VirtualizingPanel.IsVirtualizing), only the rows in view have containers.
    /// </summary>
    public class VirtualizingWrapPanel : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Size.Empty means no tile has been measured yet; MeasureFirstItem fills it on the next
        /// measure.
        /// </summary>
        private Size _itemSize = Size.Empty;
        private Size _extent;
        private Size _viewport;
        private Point _offset;
        /// <summary>
        /// Tiles per row from the last measure. It is kept at 1 or more because ArrangeOverride and
        /// ScrollToIndex divide by it.
        /// </summary>
        private int _itemsPerRow = 1;

        /// <summary>Scrolls so that the tile at the index is in view.</summary>
        public void ScrollToIndex(int index)
        {
            if (index < 0 || _itemSize.IsEmpty || _itemSize.Height <= 0)
                return;

            // Example: with 4 tiles per row, each 100 high, index 9 is in row 2 at top 200. With
            // offset 0 and a 150 viewport, its bottom at 300 is below the view, so the offset
            // becomes 150, just enough to show the whole row.
            double top = (index / Math.Max(1, _itemsPerRow)) * _itemSize.Height;
            if (top < _offset.Y)
                SetVerticalOffset(top);
            else if (top + _itemSize.Height > _offset.Y + _viewport.Height)
                SetVerticalOffset(top + _itemSize.Height - _viewport.Height);
        }

        private int ItemCount => ItemsControl.GetItemsOwner(this)?.Items.Count ?? 0;

        private bool Virtualizes
        {
            get
            {
                var owner = ItemsControl.GetItemsOwner(this);
                // With no items owner, the panel is treated as virtualizing.
                return owner == null || GetIsVirtualizing(owner);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Touching the children makes sure the generator is ready.
            _ = InternalChildren;
            var generator = ItemContainerGenerator;
            int count = ItemCount;

            if (count == 0)
            {
                // With no items, the empty range 0..-1 makes CleanUp remove every container that
                // is left.
                CleanUp(0, -1);
                UpdateScrollInfo(availableSize, new Size(0, 0));
                return new Size(0, 0);
            }

            if (_itemSize.IsEmpty)
                _itemSize = MeasureFirstItem();

            // Unbounded width puts all tiles in one row. Example: width 530 with 120-wide tiles
            // gives 4 per row. Ten items then need (10 + 3) / 4 = 3 rows, an extent 300 high for
            // 100-high tiles.
            double width = double.IsInfinity(availableSize.Width) ? _itemSize.Width * count : availableSize.Width;
            _itemsPerRow = Math.Max(1, (int)Math.Floor(width / Math.Max(1, _itemSize.Width)));
            int rows = (count + _itemsPerRow - 1) / _itemsPerRow;
            var extent = new Size(Math.Max(width, _itemsPerRow * _itemSize.Width), rows * _itemSize.Height);
            UpdateScrollInfo(availableSize, extent);

            int first = 0;
            int last = count - 1;
            // Without virtualization or a bounded viewport height, every item gets a container.
            if (Virtualizes && !double.IsInfinity(_viewport.Height) && _itemSize.Height > 0)
            {
                // Example: offset 250, viewport 300, tile height 100 and 4 per row give rows 2
                // through 6, so items 8 to 27 are realized, clipped to count - 1. The view itself
                // ends inside row 5, so row 6 below it also gets containers.
                int firstRow = (int)Math.Floor(_offset.Y / _itemSize.Height);
                int lastRow = (int)Math.Ceiling((_offset.Y + _viewport.Height) / _itemSize.Height);
                first = Math.Min(count - 1, Math.Max(0, firstRow * _itemsPerRow));
                last = Math.Min(count - 1, (lastRow + 1) * _itemsPerRow - 1);
            }

            var start = generator.GeneratorPositionFromIndex(first);
            // An offset of 0 means the position is an already realized container at that child
            // index. Otherwise the index names the realized container before the item, so a new
            // container goes one slot later.
            int childIndex = start.Offset == 0 ? start.Index : start.Index + 1;
            using (generator.StartAt(start, GeneratorDirection.Forward, true))
            {
                for (int i = first; i <= last; i++, childIndex++)
                {
                    // Because StartAt allows starting at realized items, containers that already
                    // exist come back with isNew false and keep their place. Only new ones are
                    // inserted at childIndex and prepared.
                    var child = (UIElement)generator.GenerateNext(out bool isNew);
                    if (child == null)
                        break;
                    if (isNew)
                    {
                        if (childIndex >= InternalChildren.Count)
                            AddInternalChild(child);
                        else
                            InsertInternalChild(childIndex, child);
                        generator.PrepareItemContainer(child);
                    }
                    // Every tile is measured at the one cached size, whatever its own content asks
                    // for.
                    child.Measure(_itemSize);
                }
            }

            // This runs after realization, so containers from the previous range that now fall
            // outside first..last are removed.
            CleanUp(first, last);

            double height = double.IsInfinity(availableSize.Height) ? extent.Height : availableSize.Height;
            return new Size(double.IsInfinity(availableSize.Width) ? extent.Width : availableSize.Width, height);
        }

        private Size MeasureFirstItem()
        {
            var generator = ItemContainerGenerator;
            var position = generator.GeneratorPositionFromIndex(0);
            using (generator.StartAt(position, GeneratorDirection.Forward, true))
            {
                // The first item's container is generated at child slot 0 and measured with
                // unbounded room. If it falls outside the visible range, the CleanUp at the end of
                // the same measure removes it.
                var child = (UIElement)generator.GenerateNext(out bool isNew);
                // If the generator yields no container, a 100 by 100 tile is assumed. A real size
                // is clamped to at least 1 by 1, so later divisions by the tile size stay finite.
                if (child == null)
                    return new Size(100, 100);
                if (isNew)
                {
                    InsertInternalChild(0, child);
                    generator.PrepareItemContainer(child);
                }
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var size = child.DesiredSize;
                return new Size(Math.Max(1, size.Width), Math.Max(1, size.Height));
            }
        }

        // Removes the containers of the items outside first..last.
        private void CleanUp(int first, int last)
        {
            var generator = ItemContainerGenerator;
            // Walking backwards keeps the child indexes not yet visited valid while children are
            // removed. GeneratorPosition(i, 0) maps child i to its item index.
            for (int i = InternalChildren.Count - 1; i >= 0; i--)
            {
                var position = new GeneratorPosition(i, 0);
                int index = generator.IndexFromGeneratorPosition(position);
                if (index >= first && index <= last)
                    continue;
                generator.Remove(position, 1);
                RemoveInternalChildRange(i, 1);
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var generator = ItemContainerGenerator;
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                int index = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                if (index < 0)
                    continue;
                // Placement comes from the item index alone, shifted by the scroll offset: with 4
                // per row, item 9 goes to column 1 of row 2.
                int row = index / _itemsPerRow;
                int column = index % _itemsPerRow;
                InternalChildren[i].Arrange(new Rect(
                    column * _itemSize.Width - _offset.X,
                    row * _itemSize.Height - _offset.Y,
                    _itemSize.Width,
                    _itemSize.Height));
            }
            return finalSize;
        }

        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    // The children the generator reports for this change are dropped, limited to
                    // the children that actually exist.
                    if (args.Position.Index >= 0 && args.Position.Index < InternalChildren.Count)
                        RemoveInternalChildRange(args.Position.Index, Math.Min(args.ItemUICount, InternalChildren.Count - args.Position.Index));
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Another set of items (another folder, another view) may have another tile size.
                    _itemSize = Size.Empty;
                    break;
            }
            base.OnItemsChanged(sender, args);
        }

        protected override void OnClearChildren()
        {
            base.OnClearChildren();
            _itemSize = Size.Empty;
        }

        protected override void BringIndexIntoView(int index)
        {
            ScrollToIndex(index);
        }

        #region IScrollInfo

        private void UpdateScrollInfo(Size availableSize, Size extent)
        {
            // The viewport is the whole available size, so an unbounded height makes the viewport
            // infinite.
            var viewport = availableSize;
            // Example of the clamp below: an extent of 1000 and a viewport of 300 cap the offset
            // at 700. Content shorter than the viewport brings the offset back to 0.
            if (extent != _extent || viewport != _viewport)
            {
                _extent = extent;
                _viewport = viewport;
                // The offset stays within the content after a resize or fewer items.
                _offset.Y = Math.Max(0, Math.Min(_offset.Y, _extent.Height - _viewport.Height));
                ScrollOwner?.InvalidateScrollInfo();
            }
        }

        public ScrollViewer ScrollOwner { get; set; }

        public bool CanHorizontallyScroll { get; set; }

        public bool CanVerticallyScroll { get; set; }

        public double ExtentWidth => _extent.Width;

        public double ExtentHeight => _extent.Height;

        public double ViewportWidth => _viewport.Width;

        public double ViewportHeight => _viewport.Height;

        public double HorizontalOffset => _offset.X;

        public double VerticalOffset => _offset.Y;

        /// <summary>
        /// A line is a third of a tile, at least 16. Tiles 120 high scroll 40 per line, and with 3
        /// wheel lines, 120 per wheel notch.
        /// </summary>
        private double LineHeight => _itemSize.IsEmpty ? 16 : Math.Max(16, _itemSize.Height / 3);

        public void LineUp() => SetVerticalOffset(VerticalOffset - LineHeight);

        public void LineDown() => SetVerticalOffset(VerticalOffset + LineHeight);

        public void LineLeft() => SetHorizontalOffset(HorizontalOffset - 16);

        public void LineRight() => SetHorizontalOffset(HorizontalOffset + 16);

        public void PageUp() => SetVerticalOffset(VerticalOffset - ViewportHeight);

        public void PageDown() => SetVerticalOffset(VerticalOffset + ViewportHeight);

        public void PageLeft() => SetHorizontalOffset(HorizontalOffset - ViewportWidth);

        public void PageRight() => SetHorizontalOffset(HorizontalOffset + ViewportWidth);

        public void MouseWheelUp() => SetVerticalOffset(VerticalOffset - LineHeight * SystemParameters.WheelScrollLines);

        public void MouseWheelDown() => SetVerticalOffset(VerticalOffset + LineHeight * SystemParameters.WheelScrollLines);

        public void MouseWheelLeft() => LineLeft();

        public void MouseWheelRight() => LineRight();

        public void SetHorizontalOffset(double offset)
        {
            offset = Math.Max(0, Math.Min(offset, ExtentWidth - ViewportWidth));
            if (offset == _offset.X)
                return;
            _offset.X = offset;
            ScrollOwner?.InvalidateScrollInfo();
            // Horizontal scrolling does not change which rows are realized, so arranging again is
            // enough.
            InvalidateArrange();
        }

        public void SetVerticalOffset(double offset)
        {
            // With an unbounded viewport there is nothing to scroll.
            if (double.IsInfinity(ViewportHeight))
                return;
            offset = Math.Max(0, Math.Min(offset, ExtentHeight - ViewportHeight));
            if (offset == _offset.Y)
                return;
            _offset.Y = offset;
            ScrollOwner?.InvalidateScrollInfo();
            // Other rows come into view: their containers are made on the next measure.
            InvalidateMeasure();
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            if (visual is UIElement element)
            {
                // The visual may be a tile or something inside one; either way, that tile's item
                // index is scrolled into view. The rectangle is returned unchanged.
                int i = InternalChildren.IndexOf(element);
                if (i < 0)
                {
                    // A descendant of a tile: find the tile.
                    DependencyObject current = visual;
                    while (current != null && !(current is UIElement ue && InternalChildren.Contains(ue)))
                        current = VisualTreeHelper.GetParent(current);
                    i = current is UIElement tile ? InternalChildren.IndexOf(tile) : -1;
                }
                if (i >= 0)
                {
                    int index = ItemContainerGenerator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                    ScrollToIndex(index);
                }
            }
            return rectangle;
        }

        #endregion
    }
}
