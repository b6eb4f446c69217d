/*
 * Draws a translucent rectangle on the canvas. BeginDrag places it at the press point, UpdateDrag
 * resizes it to the box spanned by the start point and the pointer, and Finish takes it off the
 * canvas and returns null when either side is under 3 units.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

internal sealed class HighlightTool : DragToolBase
{
    private Rectangle highlight;

    public HighlightTool(ToolContext tools) : base(tools) { }

    public override void BeginDrag(Point point)
    {
        base.BeginDrag(point);

        var color = Context.GetColorProvider().Invoke();
        // Alpha 90 out of 255 makes the fill roughly 35 percent opaque over the picked color.
        var fill = Color.FromArgb(90, color.R, color.G, color.B);
        highlight = new Rectangle { Fill = new SolidColorBrush(fill), StrokeThickness = 0 };
        Canvas.SetLeft(highlight, point.X);
        Canvas.SetTop(highlight, point.Y);
        Context.Canvas().Children.Add(highlight);
    }

    public override void UpdateDrag(Point point)
    {
        if (highlight == null) return;
        // Bounds are rebuilt from StartPoint and the current point on every move, so Left and Top
        // are set again along with the size.
        var bounds = RectFromPoints(StartPoint, point);
        Canvas.SetLeft(highlight, bounds.X);
        Canvas.SetTop(highlight, bounds.Y);
        highlight.Width = bounds.Width;
        highlight.Height = bounds.Height;
    }

    public override UIElement Finish(Point point)
    {
        var element = highlight;
        highlight = null;
        if (element != null)
        {
            // For example, a 40 by 2 drag counts as a stray click and leaves nothing behind.
            if (element.Width < 3 || element.Height < 3)
            {
                Context.Canvas().Children.Remove(element);
                return null;
            }
        }
        return element;
    }
}
