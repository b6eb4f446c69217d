using System;
using System.Windows;
using DalmeLio.Recording.Misc;
using ScreenRecorderLib;

namespace DalmeLio.Recording.Core
{
	/// <summary>A region chosen on screen: the display part to record and where to draw the indicator.</summary>
	public class RegionPick
	{
		public bool Cancelled { get; set; }

		/// <summary>The display holding the region, with the region as its SourceRect.</summary>
		public RecordingSourceBase Source { get; set; }

		/// <summary>The region in screen pixels (the recording indicator frames it).</summary>
		public Rect IndicatorScreenRect { get; set; }

		public static RegionPick Cancel() => new RegionPick { Cancelled = true };
	}

	/// <summary>A window chosen on screen: recorded as its part of its display, followed while it moves.</summary>
	public class WindowPick
	{
		public bool Cancelled { get; set; }

		/// <summary>The display holding the window, with the window's rect as its SourceRect.</summary>
		public RecordingSourceBase Source { get; set; }

		/// <summary>The window the recording indicator frames.</summary>
		public IntPtr IndicatorHwnd { get; set; }

		/// <summary>The window whose rect the recording follows.</summary>
		public IntPtr FollowHwnd { get; set; }

		/// <summary>The monitor the followed window's rect is clamped to.</summary>
		public MonitorHelper.DisplayInfo FollowMonitor { get; set; }

		public static WindowPick Cancel() => new WindowPick { Cancelled = true };
	}
}
