using System.Windows;
using System.Windows.Media;

namespace NeatView.Controls
{
    /// <summary>Visual-tree searches used by views and controls.</summary>
    public static class VisualTreeExtensions
    {
        /// <summary>The first descendant of type T (depth first), or null.</summary>
        public static T FindVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    return found;
                var nested = FindVisualChild<T>(child);
                if (nested != null)
                    return nested;
            }
            return null;
        }
    }
}
