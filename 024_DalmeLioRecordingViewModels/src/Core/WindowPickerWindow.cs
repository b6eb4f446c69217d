using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ScreenRecorderLib;

namespace DalmeLio.Recording.Core
{
	/// <summary>
	/// A see-through overlay over all screens that frames the window under the mouse; a click
	/// picks it (SourcePicker.PickWindow). Esc or a right click cancels. The recorder's own windows
	/// are not offered.
	/// </summary>
	public class WindowPickerWindow : ScreenOverlayWindow
	{
		readonly Rectangle _frame;
		readonly List<(IntPtr Hwnd, ScreenRect Rect)> _candidates;
		IntPtr _hovered;

		public WindowPickerWindow()
			: this(new Rectangle
			{
				Stroke = Brushes.Red,
				StrokeThickness = 3,
				Fill = new SolidColorBrush(Color.FromArgb(0x30, 0xFF, 0x00, 0x00)),
				Visibility = Visibility.Collapsed
			})
		{
		}

		// Almost clear: a fully clear layered window would let the clicks through.
		WindowPickerWindow(Rectangle frame)
			: base(new SolidColorBrush(Color.FromArgb(0x01, 0, 0, 0)), Cursors.Hand, frame)
		{
			_frame = frame;
			// Taken once, before the overlay is up: the top-level windows, front to back.
			_candidates = GetCandidateWindows();
		}

		/// <summary>The picked window, once picked.</summary>
		public IntPtr SelectedHwnd { get; private set; }

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			var hit = HitTest();
			if (hit.Hwnd == _hovered)
				return;
			_hovered = hit.Hwnd;
			if (hit.Hwnd == IntPtr.Zero)
			{
				_frame.Visibility = Visibility.Collapsed;
				return;
			}
			// The window's pixel rect, drawn in this overlay's own units.
			var topLeft = PointFromScreen(new Point(hit.Rect.Left, hit.Rect.Top));
			var bottomRight = PointFromScreen(new Point(hit.Rect.Right, hit.Rect.Bottom));
			Canvas.SetLeft(_frame, topLeft.X);
			Canvas.SetTop(_frame, topLeft.Y);
			_frame.Width = Math.Max(0, bottomRight.X - topLeft.X);
			_frame.Height = Math.Max(0, bottomRight.Y - topLeft.Y);
			_frame.Visibility = Visibility.Visible;
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			var hit = HitTest();
			if (hit.Hwnd == IntPtr.Zero)
				return;
			SelectedHwnd = hit.Hwnd;
			DialogResult = true;
		}


		(IntPtr Hwnd, ScreenRect Rect) HitTest()
		{
			if (!GetCursorPos(out var p))
				return (IntPtr.Zero, null);
			foreach (var candidate in _candidates)
			{
				var r = candidate.Rect;
				if (p.X >= r.Left && p.X < r.Right && p.Y >= r.Top && p.Y < r.Bottom)
					return candidate;
			}
			return (IntPtr.Zero, null);
		}

		static List<(IntPtr, ScreenRect)> GetCandidateWindows()
		{
			var result = new List<(IntPtr, ScreenRect)>();
			var ownProcess = (uint)Environment.ProcessId;
			var shell = GetShellWindow();
			EnumWindows((hwnd, _) =>
			{
				if (hwnd == shell || !IsWindowVisible(hwnd))
					return true;
				GetWindowThreadProcessId(hwnd, out var pid);
				if (pid == ownProcess)
					return true;
				if (GetWindowTextLength(hwnd) == 0)
					return true;
				var exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
				if ((exStyle & WS_EX_TOOLWINDOW) != 0)
					return true;
				// Hidden store apps and windows on other virtual desktops are "cloaked".
				if (DwmGetWindowAttribute(hwnd, DWMWA_CLOAKED, out int cloaked, sizeof(int)) == 0 && cloaked != 0)
					return true;
				if (SourcePicker.TryGetWindowScreenRect(hwnd, out var rect))
					result.Add((hwnd, rect));
				return true;
			}, IntPtr.Zero);
			return result;
		}

		const int GWL_EXSTYLE = -20;
		const int WS_EX_TOOLWINDOW = 0x80;
		const int DWMWA_CLOAKED = 14;

		[StructLayout(LayoutKind.Sequential)]
		struct POINT
		{
			public int X, Y;
		}

		delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

		[DllImport("user32.dll")]
		static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

		[DllImport("user32.dll")]
		static extern bool IsWindowVisible(IntPtr hwnd);

		[DllImport("user32.dll")]
		static extern IntPtr GetShellWindow();

		[DllImport("user32.dll")]
		static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		static extern int GetWindowTextLength(IntPtr hwnd);

		[DllImport("user32.dll")]
		static extern int GetWindowLong(IntPtr hwnd, int index);

		[DllImport("user32.dll")]
		static extern bool GetCursorPos(out POINT point);

		[DllImport("dwmapi.dll")]
		static extern int DwmGetWindowAttribute(IntPtr hwnd, int attribute, out int value, int size);
	}
}
