using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;

/// <summary>
/// Base class for all drawing tools. Each tool manages its own shape lifecycle.
/// Derived classes handle specific tool behavior (rectangle, arrow, text, etc.)
/// </summary>
abstract class DragToolBase : IDrawingTool
{
	/// <summary>
	/// Tools never replace the context; its canvas, providers and callbacks are read at each use,
	/// so host changes between drags take effect.
	/// </summary>
	readonly protected ToolContext Context;
	protected Point StartPoint;

	protected DragToolBase(ToolContext context)
	{
		Context = context;
	}

	/// <summary>
	/// Begins a new drawing operation and remembers where it started.
	/// Derived tools create and display their preview shape here.
	/// </summary>
	/// <param name="point">Mouse position where drawing starts</param>
	public virtual void BeginDrag(Point point)
	{
		StartPoint = point;
	}

	/// <summary>
	/// Updates the shape during mouse drag. Creates "rubber band" effect.
	/// </summary>
	/// <param name="point">Current mouse position</param>
	public abstract void UpdateDrag(Point point);

	/// <summary>
	/// Finishes drawing, returns the finished shape or null.
	/// </summary>
	public abstract UIElement? Finish(Point point);

	/// <summary>
	/// Returns the appropriate mouse cursor for this tool.
	/// </summary>
	public virtual Cursor Cursor => Cursors.Cross;

	#region Helper Methods

	/// <summary>
	/// Calculates bounding rectangle from two points.
	/// Used by the rectangle and pixelate tools.
	/// </summary>
	protected static Rect RectFromPoints(Point a, Point b)
	{
		// Taking min/abs lets the user drag in any direction; for (50,20) and (10,80) this gives
		// x=10, y=20, width 40, height 60.
		double minX = Math.Min(a.X, b.X);
		double minY = Math.Min(a.Y, b.Y);
		double width = Math.Abs(a.X - b.X);
		double height = Math.Abs(a.Y - b.Y);

		return new Rect(minX, minY, width, height);
	}

	#endregion
}

/// <summary>
/// Rectangle drawing tool. Creates a rectangle outline by dragging.
/// </summary>
sealed class RectangleTool(ToolContext context) : DragToolBase(context)
{
	Rectangle? _shape;

	public override void BeginDrag(Point point)
	{
		base.BeginDrag(point);
		Color color = Context.GetColorProvider().Invoke();
		double size = Context.GetSizeProvider().Invoke();

		_shape = new Rectangle
		{
			Stroke = new SolidColorBrush(color),
			StrokeThickness = size,
			Fill = Brushes.Transparent,
		};

		// Placed at the press point with no size yet, so the outline starts empty until the first
		// UpdateDrag sizes it.
		Canvas.SetLeft(_shape, point.X);
		Canvas.SetTop(_shape, point.Y);

		Context.Canvas().Children.Add(_shape);
	}

	public override void UpdateDrag(Point point)
	{
		// A move that arrives without a BeginDrag, or after Finish, is ignored.
		if (_shape == null)
			return;

		var rect = RectFromPoints(StartPoint, point);

		Canvas.SetLeft(_shape, rect.X);
		Canvas.SetTop(_shape, rect.Y);
		_shape.Width = rect.Width;
		_shape.Height = rect.Height;
	}

	public override UIElement? Finish(Point point)
	{
		// The field is cleared before the size check so a second Finish returns null instead of
		// the same shape.
		var res = _shape;
		_shape = null;

		// A click without a drag leaves Width and Height unset (NaN), which fails neither test and
		// so is kept; only a real drag under 3 pixels on either side is removed.
		if (res != null && (res.Width < 3 || res.Height < 3))
		{
			// Too small, discard
			Context.Canvas().Children.Remove(res);
			return null;
		}
		return res;
	}
}
