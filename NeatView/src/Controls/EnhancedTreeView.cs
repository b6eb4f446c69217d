using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Asked for the context menu of the tree item that is right-clicked (null: no menu, an empty
        /// list: an empty menu).
        /// </summary>
        public event Func<TreeViewItem, List<NeatView.Misc.MenuItem>> ItemContextMenuCallback;

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as DependencyObject;
            while (source != null && source is not TreeViewItem)
                source = source is Visual ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);

            if (source is TreeViewItem item)
            {
                item.IsSelected = true;
                item.Focus();
                SetItemContextMenu(item);
            }
            base.OnPreviewMouseRightButtonDown(e);
        }

        private void SetItemContextMenu(TreeViewItem item)
        {
            var callback = ItemContextMenuCallback;
            if (callback == null)
                return;

            List<NeatView.Misc.MenuItem> items = callback(item);
            if (items == null)
            {
                item.ContextMenu = null;
                return;
            }

            var menu = new ContextMenu();
            foreach (var menuItem in items)
            {
                if (menuItem.Parent is ItemsControl parent)
                    parent.Items.Remove(menuItem);
                menu.Items.Add(menuItem);
            }
            item.ContextMenu = menu;
        }
    }
}
