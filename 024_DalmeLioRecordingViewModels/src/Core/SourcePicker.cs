using System;
using System.Linq;
using System.Runtime.InteropServices;
using DalmeLio.Recording.Misc;
using ScreenRecorderLib;

namespace DalmeLio.Recording.Core
{
	/// <summary>
	/// Lets the user choose what to record (a region dragged on screen, or a window clicked) and
	/// turns the choice into a recording source: the display holding it, with the chosen part as
	/// the source rect in that display's own pixels.
	/// </summary>
	public static class SourcePicker
	{
		/// <summary>Shows the region overlay (modal); Esc or an empty drag cancels.</summary>
		public static RegionPick PickRegion()
		{
			var picker = new RegionPickerWindow();
			if (picker.ShowDialog() != true || picker.SelectedScreenRect == null)
				return RegionPick.Cancel();

			var screenRect = picker.SelectedScreenRect;
			var monitor = MonitorHelper.GetMonitorOf(screenRect);
			if (monitor == null)
				return RegionPick.Cancel();
			var local = ClampToMonitorLocal(screenRect, monitor);
			if (local.Width < 2 || local.Height < 2)
				return RegionPick.Cancel();

			return new RegionPick
			{
				Source = CreateSource(monitor, local),
				IndicatorScreenRect = new System.Windows.Rect(monitor.Bounds.Left + local.Left, monitor.Bounds.Top + local.Top, local.Width, local.Height)
			};
		}

		/// <summary>Shows the window overlay (modal); Esc cancels.</summary>
		public static WindowPick PickWindow()
		{
			var picker = new WindowPickerWindow();
			if (picker.ShowDialog() != true || picker.SelectedHwnd == IntPtr.Zero)
				return WindowPick.Cancel();

			var hwnd = picker.SelectedHwnd;
			if (!TryGetWindowScreenRect(hwnd, out var windowRect))
				return WindowPick.Cancel();
			var monitor = MonitorHelper.GetMonitorOf(windowRect);
			if (monitor == null)
				return WindowPick.Cancel();
			var local = ClampToMonitorLocal(windowRect, monitor);

			// The picked window comes to the front so it is what gets recorded.
			SetForegroundWindow(hwnd);

			return new WindowPick
			{
				Source = CreateSource(monitor, local),
				IndicatorHwnd = hwnd,
				FollowHwnd = hwnd,
				FollowMonitor = monitor
			};
		}

		/// <summary>
		/// The window's visible bounds in screen pixels; false when it is gone, minimized or empty.
		/// </summary>
		public static bool TryGetWindowScreenRect(IntPtr hwnd, out ScreenRect rect)
		{
			rect = null;
			if (hwnd == IntPtr.Zero || !IsWindow(hwnd) || IsIconic(hwnd))
				return false;
			RECT r;
			// The extended frame bounds leave out the invisible resize borders of Windows 10/11.
			if (DwmGetWindowAttribute(hwnd, DWMWA_EXTENDED_FRAME_BOUNDS, out r, Marshal.SizeOf<RECT>()) != 0 && !GetWindowRect(hwnd, out r))
				return false;
			if (r.Right <= r.Left || r.Bottom <= r.Top)
				return false;
			rect = new ScreenRect(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top);
			return true;
		}

		/// <summary>
		/// The part of a screen rectangle that lies on the monitor, in the monitor's own pixels
		/// (0,0 is its top-left corner); empty (0 x 0 at 0,0) when they do not overlap.
		/// </summary>
		public static ScreenRect ClampToMonitorLocal(ScreenRect screenRect, MonitorHelper.DisplayInfo monitor)
		{
			var bounds = monitor.Bounds;
			var left = Math.Max(screenRect.Left, bounds.Left);
			var top = Math.Max(screenRect.Top, bounds.Top);
			var right = Math.Min(screenRect.Right, bounds.Right);
			var bottom = Math.Min(screenRect.Bottom, bounds.Bottom);
			if (right <= left || bottom <= top)
				return new ScreenRect(0, 0, 0, 0);
			return new ScreenRect(left - bounds.Left, top - bounds.Top, right - left, bottom - top);
		}

		static RecordableDisplay CreateSource(MonitorHelper.DisplayInfo monitor, ScreenRect localRect)
		{
			var display = Recorder.GetDisplays().FirstOrDefault(d => d.DeviceName == monitor.DeviceName);
			return new RecordableDisplay(display?.FriendlyName ?? monitor.DeviceName, monitor.DeviceName)
			{
				SourceRect = localRect
			};
		}

		const int DWMWA_EXTENDED_FRAME_BOUNDS = 9;

		[StructLayout(LayoutKind.Sequential)]
		struct RECT
		{
			public int Left, Top, Right, Bottom;
		}

		[DllImport("dwmapi.dll")]
		static extern int DwmGetWindowAttribute(IntPtr hwnd, int attribute, out RECT value, int size);

		[DllImport("user32.dll")]
		static extern bool GetWindowRect(IntPtr hwnd, out RECT rect);

		[DllImport("user32.dll")]
		static extern bool IsWindow(IntPtr hwnd);

		[DllImport("user32.dll")]
		static extern bool IsIconic(IntPtr hwnd);

		[DllImport("user32.dll")]
		static extern bool SetForegroundWindow(IntPtr hwnd);
	}
}
