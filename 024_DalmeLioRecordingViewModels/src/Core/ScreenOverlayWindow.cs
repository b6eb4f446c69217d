using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DalmeLio.Recording.Core
{
	/// <summary>
	/// A borderless, topmost overlay over all screens with one marker shape on a canvas, closed with
	/// false by Esc or a right click; the pickers set the result themselves.
	/// </summary>
	public abstract class ScreenOverlayWindow : Window
	{
		protected readonly Canvas _canvas = new Canvas();

		protected ScreenOverlayWindow(Brush background, Cursor cursor, Shape marker)
		{
			WindowStyle = WindowStyle.None;
			AllowsTransparency = true;
			ResizeMode = ResizeMode.NoResize;
			Background = background;
			Topmost = true;
			ShowInTaskbar = false;
			Cursor = cursor;
			WindowStartupLocation = WindowStartupLocation.Manual;
			Left = SystemParameters.VirtualScreenLeft;
			Top = SystemParameters.VirtualScreenTop;
			Width = SystemParameters.VirtualScreenWidth;
			Height = SystemParameters.VirtualScreenHeight;
			_canvas.Children.Add(marker);
			Content = _canvas;
		}

		protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseRightButtonUp(e);
			DialogResult = false;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Key == Key.Escape)
				DialogResult = false;
		}
	}
}
