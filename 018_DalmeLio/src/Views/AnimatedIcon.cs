using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Views;

/// <summary>
/// The busy indicator of the initialization dialog: an open ring that turns while the dialog is
/// shown (the animation runs only while the control is loaded).
/// </summary>
public sealed class AnimatedIcon : Grid
{
    private readonly RotateTransform _rotation = new RotateTransform();

    public AnimatedIcon()
    {
        Width = 48;
        Height = 48;
        HorizontalAlignment = HorizontalAlignment.Center;
        VerticalAlignment = VerticalAlignment.Center;

        var ring = new Ellipse
        {
            StrokeThickness = 4,
            StrokeDashArray = new DoubleCollection { 15, 6 },
            RenderTransformOrigin = new Point(0.5, 0.5),
            RenderTransform = _rotation,
        };
        ring.SetResourceReference(Shape.StrokeProperty, SystemColors.HighlightBrushKey);
        Children.Add(ring);

        Loaded += (s, e) => _rotation.BeginAnimation(RotateTransform.AngleProperty,
            new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1.2))) { RepeatBehavior = RepeatBehavior.Forever });
        Unloaded += (s, e) => _rotation.BeginAnimation(RotateTransform.AngleProperty, null);
    }
}
