using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

/// <summary>
/// Pixelate tool. Covers a rectangle with a coarse pixelation of the source
/// underneath, so the original text/UI is unreadable while the macro structure
/// of the screenshot stays intact. The rect outline is drawn dashed while
/// dragging so the user sees exactly the area that will be pixelated.
///
/// Pixelation = CroppedBitmap of the source rect, scaled down, then back up
/// with NearestNeighbor. The small intermediate is what gives the blocky look;
/// upscaling with NearestNeighbor makes each block a clean rectangle rather than
/// blurry interpolated edges.
/// </summary>
sealed class SelectionTool(ToolContext context) : DragToolBase(context)
{
	/// <summary>
	/// Only a preview; the result of this tool is the pixelated image built in Finish.
	/// </summary>
	Rectangle? _outline;

	public override void BeginDrag(Point point)
	{
		base.BeginDrag(point);
		// Dashed outline preview while dragging, so users can see the exact
		// area being pixelated. We clear it on Finish and let the image take over.
		_outline = new Rectangle
		{
			Stroke = new SolidColorBrush(Color.FromArgb(180, 80, 80, 80)),
			StrokeThickness = 1,
			StrokeDashArray = new DoubleCollection { 3, 2 },
			Fill = new SolidColorBrush(Color.FromArgb(50, 0, 0, 0)),
		};
		Canvas.SetLeft(_outline, point.X);
		Canvas.SetTop(_outline, point.Y);
		Context.Canvas().Children.Add(_outline);
	}

	public override void UpdateDrag(Point point)
	{
		if (_outline == null)
			return;

		var rect = RectFromPoints(StartPoint, point);
		Canvas.SetLeft(_outline, rect.X);
		Canvas.SetTop(_outline, rect.Y);
		_outline.Width = rect.Width;
		_outline.Height = rect.Height;
	}

	public override UIElement? Finish(Point point)
	{
		try
		{
			// Tear down the outline preview before producing the final image, otherwise
			// the dashed rect would linger above the pixelated patch.
			if (_outline != null)
			{
				Context.Canvas().Children.Remove(_outline);
			}
			_outline = null;

			var rect = RectFromPoints(StartPoint, point);
			// A drag under 4 pixels on a side, or a context with no source or host element,
			// produces nothing.
			if (rect.Width < 4 || rect.Height < 4 || Context.Source == null || Context.GetHostElement() == null)
				return null;

			// Map canvas coordinates to source pixels through the displayed element's size.
			double imgW = Context.GetHostElement()!.ActualWidth;
			double imgH = Context.GetHostElement()!.ActualHeight;
			if (imgW <= 0 || imgH <= 0)
				return null;

			// Source pixels per displayed unit; a 2000-pixel-wide bitmap shown 1000 wide gives
			// scaleX 2.
			double scaleX = Context.Source.PixelWidth / imgW;
			double scaleY = Context.Source.PixelHeight / imgH;

			// Floor on the origin and Ceiling on the size so the crop covers the whole dragged
			// area, rounding outward.
			int cropX = (int)Math.Floor(rect.X * scaleX);
			int cropY = (int)Math.Floor(rect.Y * scaleY);
			int cropW = (int)Math.Ceiling(rect.Width * scaleX);
			int cropH = (int)Math.Ceiling(rect.Height * scaleY);

			// Clamp to source bounds — pointer positions can extend past the canvas
			// edge, and CroppedBitmap throws on out-of-range rects.
			cropX = Math.Max(0, Math.Min(cropX, Context.Source.PixelWidth - 1));
			cropY = Math.Max(0, Math.Min(cropY, Context.Source.PixelHeight - 1));
			// Width and height are clamped after the origin so origin plus size never exceeds the
			// bitmap.
			cropW = Math.Min(cropW, Context.Source.PixelWidth - cropX);
			cropH = Math.Min(cropH, Context.Source.PixelHeight - cropY);
			if (cropW <= 0 || cropH <= 0)
				return null;

			// Pixelation: crop the source region, scale DOWN to erase detail,
			// scale UP with NearestNeighbor so blocks stay sharp.
			var cropped = new CroppedBitmap(Context.Source, new Int32Rect(cropX, cropY, cropW, cropH));

			// Each 12×12 block of source pixels becomes one pixel.
			double scale = 1.0 / 12;
			// A crop under 12 pixels on a side can scale to zero pixels, which the next check
			// rejects.
			var transform = new TransformedBitmap(cropped, new ScaleTransform(scale, scale));
			if (transform.PixelWidth < 1 || transform.PixelHeight < 1)
			{
				return null;
			}
			// Frozen so the bitmap can be shared by the renderer without change tracking.
			transform.Freeze();

			var image = new Image
			{
				Source = transform,
				Width = rect.Width,
				Height = rect.Height,
				Stretch = Stretch.Fill,
				SnapsToDevicePixels = false,
			};
			RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.NearestNeighbor);
			RenderOptions.SetEdgeMode(image, EdgeMode.Aliased);

			Canvas.SetLeft(image, rect.X);
			Canvas.SetTop(image, rect.Y);
			Context.Canvas().Children.Add(image);
			return image;
		}
		catch
		{
			// Any imaging failure just drops the mask; the outline is already gone, so nothing is
			// left behind.
			return null;
		}
	}
}
