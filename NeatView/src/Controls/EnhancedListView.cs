/*
 * Decides per right click whether the list's context menu may open. OnContextMenuOpening asks
 * FindItemContainer whether the click's original source lies inside a ListViewItem, then checks
 * the matching flag, PreventItemContextMenu for items or PreventContextMenu for the empty area,
 * and stops the menu when that flag is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NeatView.Controls
{
    /// <summary>
    /// The browser's item list: a <see cref="ListView"/> whose context menu can be suppressed
    /// on the empty area (<see cref="PreventContextMenu"/>) or on items (<see cref="PreventItemContextMenu"/>).
    /// </summary>
    public class EnhancedListView : ListView
    {
        public static readonly DependencyProperty PreventContextMenuProperty =
            DependencyProperty.Register(nameof(PreventContextMenu), typeof(bool), typeof(EnhancedListView), new PropertyMetadata(false));

        public static readonly DependencyProperty PreventItemContextMenuProperty =
            DependencyProperty.Register(nameof(PreventItemContextMenu), typeof(bool), typeof(EnhancedListView), new PropertyMetadata(false));

        public bool PreventContextMenu
        {
            get => (bool)GetValue(PreventContextMenuProperty);
            set => SetValue(PreventContextMenuProperty, value);
        }

        public bool PreventItemContextMenu
        {
            get => (bool)GetValue(PreventItemContextMenuProperty);
            set => SetValue(PreventItemContextMenuProperty, value);
        }

        /// <summary>Position of the item in the list, or -1.</summary>
        public int GetIndex(object item)
        {
            return Items.IndexOf(item);
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            // FindItemContainer returns null for clicks on empty space or the list's own parts, so
            // onItem picks which of the two flags applies.
            bool onItem = FindItemContainer(e.OriginalSource as DependencyObject) != null;
            if ((onItem && PreventItemContextMenu) || (!onItem && PreventContextMenu))
            {
                // Marking the event handled keeps the menu closed; returning skips the base call.
                e.Handled = true;
                return;
            }
            base.OnContextMenuOpening(e);
        }

        private ListViewItem FindItemContainer(DependencyObject source)
        {
            // Stopping at the list itself keeps an item of an enclosing list from being found.
            while (source != null && source != this)
            {
                if (source is ListViewItem item)
                    return item;
                // Text elements such as a Run are not Visuals, and VisualTreeHelper.GetParent
                // throws for them, so their logical parent is used.
                source = source is Visual || source is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(source)
                    : LogicalTreeHelper.GetParent(source);
            }
            return null;
        }
    }
}
