using System;
using DalmeLio.Recording.Core;

namespace DalmeLio.Recording
{
	/// <summary>
	/// DalmeLio.Recording.exe, the screen recorder beside DalmeLio.exe. DalmeLio starts it (its
	/// recording page's "record again" passes the current skin; a hotkey launch passes a
	/// RecordingMode name: FullScreen, Region or Window). Only one recorder runs: a later start hands
	/// its argument to the running one and exits. A finished recording goes back to DalmeLio as
	/// `DalmeLio.exe screen-record "file"` or `DalmeLio.exe share --files "file"`.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			var payload = string.Join(" ", args ?? Array.Empty<string>()).Trim();
			if (!InstanceGate.TryAcquire())
			{
				InstanceGate.SendToRunningInstance(payload);
				return 0;
			}
			try
			{
				return new App(payload).Run();
			}
			finally
			{
				InstanceGate.Release();
			}
		}
	}
}
