using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Views
{
    public partial class DragReorderListView
    {
        /// <summary>
        /// The list item under a point of ItemList, or null when the point is over no item.
        /// </summary>
        ListBoxItem FindListBoxItem(Point position)
        {
            var hit = ItemList.InputHitTest(position) as DependencyObject;
            return FindParent<ListBoxItem>(hit);
        }

        private partial class DragAdorner
        {
            /// <summary>
            /// Moves the preview to the pointer (in ItemList coordinates) and redraws it.
            /// </summary>
            public void UpdatePosition(Point position)
            {
                _currentPos = position;
                InvalidateVisual();
            }
        }
    }
}
