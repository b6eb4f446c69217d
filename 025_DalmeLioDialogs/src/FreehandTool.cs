/*
 * Draws a freehand stroke as a rounded Polyline. BeginDrag adds the line to the canvas with the
 * current color and size, each UpdateDrag appends a point, and Finish either returns the line or
 * removes it when it has fewer than two points.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

internal sealed class FreehandTool : DragToolBase
{
    private Polyline line;

    public FreehandTool(ToolContext tools) : base(tools) { }

    public override void BeginDrag(Point point)
    {
        base.BeginDrag(point);

        var stroke = new SolidColorBrush(Context.GetColorProvider().Invoke());
        // Frozen so the brush can no longer change and WPF need not track it for changes.
        stroke.Freeze();
        line = new Polyline
        {
            Stroke = stroke,
            StrokeThickness = Context.GetSizeProvider().Invoke(),
            StrokeLineJoin = PenLineJoin.Round,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
        };
        line.Points.Add(point);

        Context.Canvas().Children.Add(line);
    }

    public override void UpdateDrag(Point point)
    {
        line?.Points.Add(point);
    }

    public override UIElement Finish(Point point)
    {
        Polyline shape = line;
        // Cleared first so any later UpdateDrag call adds nothing to the finished line.
        line = null;

        if (shape != null && shape.Points.Count < 2)
        {
            Context.Canvas().Children.Remove(shape);
            return null;
        }

        return shape;
    }
}
