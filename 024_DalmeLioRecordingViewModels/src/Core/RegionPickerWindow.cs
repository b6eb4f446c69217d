using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ScreenRecorderLib;

namespace DalmeLio.Recording.Core
{
	/// <summary>
	/// A dimmed overlay over all screens on which the user drags the region to record
	/// (SourcePicker.PickRegion). Esc or a right click cancels.
	/// </summary>
	public class RegionPickerWindow : ScreenOverlayWindow
	{
		readonly Rectangle _selection;
		Point? _start;

		public RegionPickerWindow()
			: this(new Rectangle
			{
				Stroke = Brushes.Red,
				StrokeThickness = 2,
				Fill = new SolidColorBrush(Color.FromArgb(0x30, 0xFF, 0xFF, 0xFF)),
				Visibility = Visibility.Collapsed
			})
		{
		}

		RegionPickerWindow(Rectangle selection)
			: base(new SolidColorBrush(Color.FromArgb(0x50, 0, 0, 0)), Cursors.Cross, selection)
		{
			_selection = selection;
		}

		/// <summary>The dragged region in screen pixels, once picked.</summary>
		public ScreenRect SelectedScreenRect { get; private set; }

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			_start = e.GetPosition(_canvas);
			CaptureMouse();
			UpdateSelection(_start.Value);
			_selection.Visibility = Visibility.Visible;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (_start != null)
				UpdateSelection(e.GetPosition(_canvas));
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			if (_start == null)
				return;
			ReleaseMouseCapture();
			var end = e.GetPosition(_canvas);
			// Both corners are turned into screen pixels, which the recorder works in.
			var a = PointToScreen(_start.Value);
			var b = PointToScreen(end);
			_start = null;
			var width = Math.Abs(b.X - a.X);
			var height = Math.Abs(b.Y - a.Y);
			if (width < 4 || height < 4)
			{
				_selection.Visibility = Visibility.Collapsed;
				return;
			}
			SelectedScreenRect = new ScreenRect(Math.Round(Math.Min(a.X, b.X)), Math.Round(Math.Min(a.Y, b.Y)), Math.Round(width), Math.Round(height));
			DialogResult = true;
		}


		void UpdateSelection(Point current)
		{
			var start = _start ?? current;
			Canvas.SetLeft(_selection, Math.Min(start.X, current.X));
			Canvas.SetTop(_selection, Math.Min(start.Y, current.Y));
			_selection.Width = Math.Abs(current.X - start.X);
			_selection.Height = Math.Abs(current.Y - start.Y);
		}
	}
}
