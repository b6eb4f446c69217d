using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

/// <summary>
/// Arrow drawing tool. Draws a line from start to end with an arrowhead.
/// Uses a Path with GeometryGroup instead of individual shapes for better performance.
/// </summary>
sealed class ArrowTool(ToolContext context) : DragToolBase(context)
{
	Path? _path;

	public override void BeginDrag(Point point)
	{
		base.BeginDrag(point);
		// A zero-length path (start equals end) is shown right away; CreatePath skips the
		// arrowhead while the delta length is 0.
		_path = CreatePath(point, point);
		Context.Canvas().Children.Add(_path);
	}

	public override void UpdateDrag(Point point)
	{
		if (_path == null)
			return;

		// The preview is rebuilt on every move rather than mutated, so colour and size changes
		// made mid-drag also show.
		Context.Canvas().Children.Remove(_path);
		_path = CreatePath(StartPoint, point);
		Context.Canvas().Children.Add(_path);
	}

	public override UIElement? Finish(Point point)
	{
		var path = _path;
		_path = null;

		// Measured from the start point, so anything under 5 pixels counts as a click and is
		// removed from the canvas.
		if (path != null && (point - StartPoint).Length < 5)
		{
			Context.Canvas().Children.Remove(path);
			return null;
		}
		return path;
	}

	/// <summary>
	/// Creates an arrow Path using GeometryGroup.
	/// Single Path instead of 3 separate shapes = better performance.
	/// </summary>
	Path CreatePath(Point start, Point end)
	{
		double thickness = Context.GetSizeProvider().Invoke();
		var brush = new SolidColorBrush(Context.GetColorProvider().Invoke());
		// One frozen brush is shared by Stroke and Fill, so the line and the head always match.
		brush.Freeze();

		var group = new GeometryGroup();

		// Main line
		group.Children.Add(new LineGeometry(start, end));

		// Arrowhead
		var delta = end - start;
		// Normalize on a zero vector would give NaN, so the head is only built once the pointer
		// has moved.
		if (delta.Length > 0)
		{
			delta.Normalize();

			// Two base points for arrowhead triangle
			Vector perp = new(-delta.Y, delta.X);
			// The head scales with stroke width but has a floor: at thickness 2 it is 10 long and
			// 5 wide each side; at thickness 4 it is 16 long and 10 wide.
			double lengthMultiplier = Math.Max(10, thickness * 4);
			double widthMultiplier = Math.Max(5, thickness * 2.5);

			Point arrowBase1 = end - delta * lengthMultiplier + perp * widthMultiplier;
			Point arrowBase2 = end - delta * lengthMultiplier - perp * widthMultiplier;

			// Triangle path
			var figure = new PathFigure
			{
				StartPoint = end,
				IsClosed = true,
				IsFilled = true,
			};
			figure.Segments.Add(new LineSegment(arrowBase1, true));
			figure.Segments.Add(new LineSegment(arrowBase2, true));

			var arrowGeom = new PathGeometry();
			arrowGeom.Figures.Add(figure);
			group.Children.Add(arrowGeom);
		}

		return new Path
		{
			Data = group,
			Stroke = brush,
			StrokeThickness = thickness,
			Fill = brush,
			StrokeLineJoin = PenLineJoin.Round,
			StrokeStartLineCap = PenLineCap.Round,
			StrokeEndLineCap = PenLineCap.Round
		};
	}
}
