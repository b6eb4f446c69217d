using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace NeatView.Controls
{
    /// <summary>Visual-tree searches used by views and controls.</summary>
    public static class VisualTreeExtensions
    {
        /// <summary>The first descendant of type T (breadth first, so the outermost), or null.</summary>
        public static T FindVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            return parent?.GetVisualDescendants().Skip(1).OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// root and the elements below it, breadth first: the visual tree, and the logical tree where an
        /// element has no visual children (a template not applied yet, a popup's content). An element that
        /// skip returns true for is left out with everything below it.
        /// </summary>
        public static IEnumerable<DependencyObject> GetVisualDescendants(this DependencyObject root, Func<DependencyObject, bool> skip = null)
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                if (skip != null && skip(current))
                    continue;
                yield return current;

                int count = current is Visual || current is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetChildrenCount(current)
                    : 0;
                for (int i = 0; i < count; i++)
                    queue.Enqueue(VisualTreeHelper.GetChild(current, i));
                if (count == 0)
                {
                    foreach (var child in LogicalTreeHelper.GetChildren(current).OfType<DependencyObject>())
                        queue.Enqueue(child);
                }
            }
        }
    }
}
