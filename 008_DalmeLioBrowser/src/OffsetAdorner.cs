/*
 * Draws a given element on another element's adorner layer, shifted by a movable offset, without
 * taking mouse input. Both constructors attach it to the layer at once; SetOffset moves it and
 * Detach removes it.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

sealed class OffsetAdorner : Adorner
{
    readonly AdornerLayer _layer;
    readonly UIElement _child;
    Point _position;

    public OffsetAdorner(UIElement adornee, UIElement child) : base(adornee)
    {
        _layer = AdornerLayer.GetAdornerLayer(adornee);

        _layer.Add(this);

        _child = child;

        // Hit testing is off so the pointer reaches elements beneath the drawn element.
        IsHitTestVisible = false;
    }

    public OffsetAdorner(UIElement adornee, UIElement child, Point position) : base(adornee)
    {
        _layer = AdornerLayer.GetAdornerLayer(adornee);

        _layer.Add(this);

        _child = child;

        IsHitTestVisible = false;

        SetOffset(position);
    }

    public Point GetOffset()
        => _position;

    public void SetOffset(Point point)
    {
        if (_position != point)
        {
            _position = point;

            // Asking the layer to update makes it call GetDesiredTransform again with the new
            // offset.
            _layer.Update(AdornedElement);
        }
    }

    protected override int VisualChildrenCount => 1;

    protected override Size ArrangeOverride(Size size)
    {
        _child.Arrange(new Rect(size));

        return size;
    }

    public void Detach()
        => _layer.Remove(this);

    /// <summary>
    /// Applies the base transform, then shifts by the offset less 4 on each axis, so offset (100,
    /// 50) places the child at (96, 46).
    /// </summary>
    public override GeneralTransform GetDesiredTransform(GeneralTransform generalTransform)
        =>
            new GeneralTransformGroup
            {
                Children =
                {
                    base.GetDesiredTransform(generalTransform),

                    new TranslateTransform
                    (
                        GetOffset().X - 4,
                        GetOffset().Y - 4
                    )
                }
            };

    protected override Visual GetVisualChild(int index) 
        => _child;

    protected override Size MeasureOverride(Size constraint)
    {
        _child.Measure(constraint);

        return _child.DesiredSize;
    }
}
