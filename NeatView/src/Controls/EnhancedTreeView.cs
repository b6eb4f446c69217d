using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NeatView.Controls
{
    /// <summary>
    /// The browser's folder tree: a <see cref="TreeView"/> that selects the item under the mouse
    /// on a right click, so its context menu acts on the clicked folder.
    /// </summary>
    public class EnhancedTreeView : TreeView
    {
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as DependencyObject;
            while (source != null && source is not TreeViewItem)
                source = source is Visual ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);

            if (source is TreeViewItem item)
            {
                item.IsSelected = true;
                item.Focus();
            }
            base.OnPreviewMouseRightButtonDown(e);
        }
    }
}
