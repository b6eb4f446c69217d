/*
 * Lays out a row where the first child takes the width that is left, and the other children follow
 * it on the left or sit against the right edge. When the width is short, measuring picks which of
 * the other children to drop: those with the highest DropPriority go first, and on ties the later
 * child goes first. Arranging gives dropped children an empty rectangle and positions the rest in
 * two passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views;

public sealed class SideDockPanel : Panel
{
	/// <summary>
	/// Children dropped in the last measure pass. It is recomputed on every measure and read by
	/// ArrangeOverride.
	/// </summary>
	private readonly HashSet<UIElement> _overlayChildren = new();

	public static readonly DependencyProperty DockRightProperty =
		DependencyProperty.RegisterAttached(nameof(GetDockRight), typeof(bool), typeof(SideDockPanel),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentArrange));

	/// <summary>
	/// Affects measure, not just arrange, because the priority decides which children are dropped.
	/// </summary>
	public static readonly DependencyProperty DropPriorityProperty =
		DependencyProperty.RegisterAttached(nameof(GetDropPriority), typeof(int), typeof(SideDockPanel),
			new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

	public static bool GetDockRight(DependencyObject dependencyObject) => (bool)dependencyObject.GetValue(DockRightProperty);

	public static void SetDockRight(DependencyObject dependencyObject, bool dockRight) => dependencyObject.SetValue(DockRightProperty, dockRight);

	public static int GetDropPriority(DependencyObject dependencyObject) => (int)dependencyObject.GetValue(DropPriorityProperty);

	public static void SetDropPriority(DependencyObject dependencyObject, int dropPriority) => dependencyObject.SetValue(DropPriorityProperty, dropPriority);

	protected override Size MeasureOverride(Size constraint)
	{
		var children = InternalChildren.Count;
		if (children == 0)
        {
			return new();
        }
		var height = 0.0;
		// The other children get unbounded width so their natural widths are known before any are
		// dropped.
		for (var i = 1; i < children; i++)
		{
			var child = InternalChildren[i];
			child.Measure(new(double.PositiveInfinity, constraint.Height));
			height = Math.Max(height, child.DesiredSize.Height);
		}
		var first = InternalChildren[0];
		var targetWidth = HandleOverlays(constraint.Width);
		// The first child gets whatever the kept children leave, never less than zero.
		var firstConstraintWidth = double.IsInfinity(constraint.Width) ? double.PositiveInfinity : Math.Max(0, constraint.Width - targetWidth);
		first.Measure(new(firstConstraintWidth, constraint.Height));
		height = Math.Max(height, first.DesiredSize.Height);
		// The first child counts at least its MinWidth, and the result is clamped to the
		// constraint.
		var actualWidth = Math.Max(GetMinWidth(first), first.DesiredSize.Width) + targetWidth;
		return new(double.IsInfinity(constraint.Width) ? actualWidth : Math.Min(actualWidth, constraint.Width), height);
	}

	protected override Size ArrangeOverride(Size finalSize)
	{
		var children = InternalChildren.Count;
		if (children == 0)
        {
			return finalSize;
        }
		var overlaysWidth = 0.0;
		for (var i = 1; i < children; i++)
        {
			if (!_overlayChildren.Contains(InternalChildren[i]))
				overlaysWidth += InternalChildren[i].DesiredSize.Width;
        }
		var first = InternalChildren[0];
		var firstMinWidth = GetMinWidth(first);
		// The first child gets its desired width, capped by the space the kept children leave, but
		// never less than its MinWidth.
		var firstPreferredMinWidth = Math.Max(firstMinWidth, Math.Min(first.DesiredSize.Width, finalSize.Width - overlaysWidth));
		first.Arrange(new(0, 0, firstPreferredMinWidth, finalSize.Height));
		var leftOffset = firstPreferredMinWidth;
		var rightOffset = 0.0;
		for (var i = 1; i < children; i++)
		{
			var child = InternalChildren[i];
			if (_overlayChildren.Contains(child))
			{
				// A zero-size rectangle leaves a dropped child in the tree but gives it no visible
				// space.
				child.Arrange(new(leftOffset, 0, 0, 0));
				continue;
			}
			// Right-docked children are only totalled here and positioned in the next loop, once
			// their combined width is known.
			if (GetDockRight(child))
				rightOffset += child.DesiredSize.Width;
			else
            {
				child.Arrange(new(leftOffset, 0, child.DesiredSize.Width, finalSize.Height));
				leftOffset += child.DesiredSize.Width;
            }
		}
		// The right group starts at the panel's right edge minus its total width, but never left
		// of where the left-flowing children end.
		var overlayRightOffset = Math.Max(leftOffset, finalSize.Width - rightOffset);
		for (var i = 1; i < children; i++)
		{
			var child = InternalChildren[i];
			if (_overlayChildren.Contains(child))
				continue;
			if (GetDockRight(child))
			{
				child.Arrange(new(overlayRightOffset, 0, child.DesiredSize.Width, finalSize.Height));
				overlayRightOffset += child.DesiredSize.Width;
			}
		}
		return finalSize;
	}

	// helpers

	private double HandleOverlays(double finalSize)
	{
		_overlayChildren.Clear();
		var overlays = Enumerable.Range(1, InternalChildren.Count - 1).Select(idx => InternalChildren[idx]).ToList();
		var totalOverlaysWidth = overlays.Sum(ele => ele.DesiredSize.Width);
		// With unbounded width nothing is dropped, so the set stays empty and the full width is
		// returned.
		if (double.IsInfinity(finalSize))
        {
			return totalOverlaysWidth;
		}
		var firstActualMinWidth = GetMinWidth(InternalChildren[0]);
		// Example: width 450, first MinWidth 200, children 120, 100 and 80 with priorities 0, 1
		// and 0 give a budget of 250 against a total of 300. The priority-1 child is dropped
		// first, leaving 200 within 250.5, so the loop stops.
		var preferredWidthForOverlays = finalSize - firstActualMinWidth;
		// Zero-width children are skipped because dropping them frees no space.
		foreach (var child in overlays
				.Select((child, index) => (child, index))
				.Where(o => o.child.DesiredSize.Width > 0)
				.OrderByDescending(o => GetDropPriority(o.child)) // drop the overlay having higher priority over the lower ones
				.ThenByDescending(o => o.index)) // but `GetDropPriority` doesn't distinctly set the values for each overlay child and thus we must specify how to break ties
		{
			// The half-pixel tolerance keeps rounding error from dropping an extra child.
			if (totalOverlaysWidth <= preferredWidthForOverlays + 0.5)
				break;
			_overlayChildren.Add(child.child);
			totalOverlaysWidth -= child.child.DesiredSize.Width;
		}
		return totalOverlaysWidth;
	}

	private static double GetMinWidth(UIElement ele) => (ele as FrameworkElement)?.MinWidth ?? 0.0;
}
