/*
 * Finds Start Menu shortcuts for an executable. It searches the per-user and all-users Programs
 * folders, including subfolders, for .lnk files named like the executable without its extension,
 * ignoring case. Results are yielded lazily, one folder after the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DalmeLio.Misc
{
	public static partial class StartMenuShortcutHotkey
	{
		static IEnumerable<string> EnumerateShortcuts(string shortcutPath)
		{
			// For example, a path ending in App.exe gives App, which matches App.lnk or app.lnk in
			// any subfolder.
			var exeName = Path.GetFileNameWithoutExtension(shortcutPath);
			var dirs = new[]
			{
				Environment.GetFolderPath(Environment.SpecialFolder.Programs),
				Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms)
			};

			foreach (var dir in dirs)
			{
				// A folder that the system cannot resolve or that does not exist is skipped.
				if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
				{
					continue;
				}

				string[] files;
				// C# forbids yield inside a try with a catch, so each folder's matches are
				// gathered into an array first; a failure skips that folder only.
				try
				{
					files = Directory.GetFiles(dir, "*.lnk", SearchOption.AllDirectories)
						.Where(lnkPath => string.Equals(Path.GetFileNameWithoutExtension(lnkPath), exeName, StringComparison.OrdinalIgnoreCase))
						.ToArray();
				}
				catch
				{
					continue;
				}

				foreach (var f in files)
				{
					yield return f;
				}
			}
		}
	}
}
