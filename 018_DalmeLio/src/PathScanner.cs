/*
 * Lists candidate restore files in a data folder. autosave.json comes first even when it does not
 * exist, then autosave.backup if it is present, then each file directly inside the transferbags
 * subfolder if that folder exists.
 */
using System.IO;
using System.Collections.Generic;

public static partial class PathScanner
{
	public static IEnumerable<string> EnumeratePossibleRestoreFilePaths(string dataFolder)
	{
		yield return Path.Combine(dataFolder, "autosave.json");

		var backupFilePath = Path.Combine(dataFolder, "autosave.backup");
		if (File.Exists(backupFilePath))
		{
			yield return backupFilePath;
		}

		var transferBagFolder = Path.Combine(dataFolder, "transferbags");
		if (!Directory.Exists(transferBagFolder))
		{
			yield break;
		}

		var files = Directory.GetFiles(transferBagFolder);
		foreach (var file in files)
		{
			yield return file;
		}
	}
}
