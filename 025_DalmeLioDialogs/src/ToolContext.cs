using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

/// <summary>
/// Packages the shared state and callbacks that draw tools need to operate
/// independently. Instead of passing several parameters to every tool's
/// methods, we pass one context object.
/// </summary>
sealed class ToolContext
{
	#region Required State

	/// <summary>
	/// Canvas containing all annotation elements (Image, Shapes, etc.)
	/// </summary>
	Canvas? _canvas;

	/// <summary>
	/// The underlying bitmap image
	/// </summary>
	BitmapSource? _source;

	/// <summary>
	/// The visible image control (for ActualWidth, ActualHeight)
	/// </summary>
	FrameworkElement? _image;

	#endregion

	#region Function References

	/// <summary>Returns currently selected draw color from UI</summary>
	Func<Color>? _getColor;

	/// <summary>Returns currently selected stroke width from UI</summary>
	Func<double>? _getSize;

	/// <summary>Called with each element a tool commits to the canvas</summary>
	Action<UIElement>? _elementAdded;

	/// <summary>Called when an input that held keyboard focus is removed</summary>
	Action? _cancel;
	#endregion

	/// <summary>
	/// The non-null assertion assumes SetCanvas has run; before that this returns null and tools
	/// fail on first use.
	/// </summary>
	public Canvas Canvas()
	{
		return _canvas!;
	}

	public void SetCanvas(Canvas canvas)
	{
		_canvas = canvas;
	}

	public BitmapSource? Source
	{
		get => _source;
		set => _source = value;
	}

	public FrameworkElement? GetHostElement()
	{
		return _image;
	}

	public void SetHostElement(FrameworkElement image)
	{
		_image = image;
	}

	/// <summary>
	/// Like the size provider, required before any tool starts; tools invoke it without a null
	/// check.
	/// </summary>
	public Func<Color> GetColorProvider()
	{
		return _getColor!;
	}

	public void SetColorProvider(Func<Color> getColor)
	{
		_getColor = getColor;
	}

	public Func<double> GetSizeProvider()
	{
		return _getSize!;
	}

	public void SetSizeProvider(Func<double> getSize)
	{
		_getSize = getSize;
	}

	/// <summary>
	/// Optional; callers use ?. so a missing callback is simply skipped.
	/// </summary>
	public Action<UIElement>? GetElementCallback()
	{
		return _elementAdded;
	}

	public void SetElementCallback(Action<UIElement> elementAdded)
	{
		_elementAdded = elementAdded;
	}

	public Action? GetCancelCallback()
	{
		return _cancel;
	}

	public void SetCancelCallback(Action cancel)
	{
		_cancel = cancel;
	}
}
