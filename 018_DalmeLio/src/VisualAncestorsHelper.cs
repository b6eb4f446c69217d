/*
 * Lazily walks the visual tree upward from an element, yielding each FrameworkElement ancestor
 * nearest first and skipping other visual types.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

internal static partial class VisualAncestorsHelper
{
	internal static IEnumerable<FrameworkElement> GetParents(this FrameworkElement self)
	{
		var parent = VisualTreeHelper.GetParent(self);

		while (parent != null)
		{
			if (parent is FrameworkElement fe)
			{
				yield return fe;
			}

			parent = VisualTreeHelper.GetParent(parent);
		}
	}
}
