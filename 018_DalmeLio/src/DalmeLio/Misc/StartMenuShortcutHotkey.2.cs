/*
 * Finds Start Menu shortcut (.lnk) files whose name without extension equals the given app file's
 * name. It searches the current user's Programs folder and then the all-users one, each
 * recursively, and skips any folder that is missing.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace DalmeLio.Misc
{
	public static partial class StartMenuShortcutHotkey
	{
		public static IEnumerable<string> DetectAppFilePaths(string appFilePath)
		{
			var appFileName = Path.GetFileNameWithoutExtension(appFilePath);
			var startMenuPaths = new[]
			{
				Environment.GetFolderPath(Environment.SpecialFolder.Programs), // Current user
				Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), // All users
			};

			foreach (var folder in startMenuPaths)
			{
				if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
					continue;

				string[] shortcuts;

				try
				{
					// The matches are gathered into an array inside try, because C# forbids yield
					// inside a try with catch. If any subfolder throws, that folder's matches are
					// all dropped, and the name comparison is case-sensitive.
					shortcuts = Directory.GetFiles(folder, "*.lnk", SearchOption.AllDirectories)
						.Where(z => Path.GetFileNameWithoutExtension(z) == appFileName).ToArray();
				}
				catch
				{
					continue;
				}

				foreach (var shortcut in shortcuts)
				{
					yield return shortcut;
				}
			}
		}
	}
}
