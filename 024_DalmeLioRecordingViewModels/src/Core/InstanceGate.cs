using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using NeatView.Controls;
using NeatView.Misc;

namespace DalmeLio.Recording.Core
{
	/// <summary>
	/// Keeps one recorder running. The first process holds a named mutex; a later start (e.g. a
	/// hotkey launch from DalmeLio, or "record again") hands its command line to the running one
	/// as a custom window message and exits. The running recorder takes it in
	/// MainDialogViewModel.HandleInstanceRequest.
	/// </summary>
	public static class InstanceGate
	{
		public const string MessageId = "WND_DALMELIO_RECORDER_REQUEST";
		const string MutexName = "DalmeLio.Recording.SingleInstance";

		static Mutex _mutex;

		/// <summary>True when this process is the only recorder (it then holds the gate until it exits).</summary>
		public static bool TryAcquire()
		{
			var mutex = new Mutex(true, MutexName, out var createdNew);
			if (!createdNew)
			{
				mutex.Dispose();
				return false;
			}
			_mutex = mutex;
			return true;
		}

		public static void Release()
		{
			try { _mutex?.ReleaseMutex(); }
			catch (Exception) { }
			_mutex?.Dispose();
			_mutex = null;
		}

		/// <summary>Hands the payload to the running recorder; false when none took it.</summary>
		public static bool SendToRunningInstance(string payload)
		{
			string processName;
			using (var process = Process.GetCurrentProcess())
				processName = process.ProcessName;
			return WindowProcUtil.SendWndMessageToAllProcesses(MessageId, processName, payload ?? string.Empty, false);
		}

		/// <summary>Passes each request that arrives at the message window to onRequest.</summary>
		public static void Listen(MessageWindow messageWindow, Action<string> onRequest)
		{
			if (messageWindow == null)
				return;
			MessageWindow.RegisterCustomMessage(MessageId);
			messageWindow.CustomMessage += (sender, args) =>
			{
				if (args.MessageId == MessageId)
					onRequest(args.Parameter ?? string.Empty);
			};
		}

		/// <summary>Flashes the window's taskbar button until the window comes to the front.</summary>
		public static void FlashTaskbar(IntPtr hwnd)
		{
			if (hwnd == IntPtr.Zero)
				return;
			var info = new FLASHWINFO
			{
				cbSize = (uint)Marshal.SizeOf<FLASHWINFO>(),
				hwnd = hwnd,
				dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG,
				uCount = uint.MaxValue,
				dwTimeout = 0
			};
			FlashWindowEx(ref info);
		}

		const uint FLASHW_ALL = 3;
		const uint FLASHW_TIMERNOFG = 12;

		[StructLayout(LayoutKind.Sequential)]
		struct FLASHWINFO
		{
			public uint cbSize;
			public IntPtr hwnd;
			public uint dwFlags;
			public uint uCount;
			public uint dwTimeout;
		}

		[DllImport("user32.dll")]
		static extern bool FlashWindowEx(ref FLASHWINFO info);
	}
}
