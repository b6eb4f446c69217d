using System;
using System.IO;

namespace DalmeLio.Recording.Misc
{
	/// <summary>
	/// Screen capture needs Windows Media Foundation, which "N" editions of Windows leave out
	/// until the Media Feature Pack is installed.
	/// </summary>
	public static class WindowsMediaFoundationChecker
	{
		public static bool IsInstalled()
		{
			if (!OperatingSystem.IsWindows())
				return false;
			var system = Environment.SystemDirectory;
			return File.Exists(Path.Combine(system, "mfplat.dll")) && File.Exists(Path.Combine(system, "mfreadwrite.dll"));
		}
	}
}
