using System;
using System.IO;

public static partial class PathScanner
{
	/// <summary>
	/// True when the program runs from a build output folder (…\bin\…) instead of an installation.
	/// </summary>
	public static bool IsDevelopmentPath()
	{
		var baseDir = AppDomain.CurrentDomain.BaseDirectory ?? string.Empty;
		return baseDir.Replace('\\', '/').Contains("/bin/", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// True when the program was not installed by the updater: an installation keeps the updater
	/// (Update.exe) in the folder above the program's version folder.
	/// </summary>
	public static bool IsPortableInstall()
	{
		var baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
		var installRoot = Path.GetDirectoryName(baseDir);
		return installRoot == null || !File.Exists(Path.Combine(installRoot, "Update.exe"));
	}
}
