using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace DalmeLio.Misc
{
	/// <summary>
	/// Keep the .lnk shortcut's hotkey in sync with the user's preference. The shortcut file
	/// holds both the target and the hotkey; toggling the hotkey means rewriting that .lnk.
	/// The shortcut may sit in the per-user or the all-users Start Menu, so the file is located
	/// by the running EXE's name and its target rather than guessing a folder.
	/// </summary>
	public static partial class StartMenuShortcutHotkey
	{
		/// <summary>
		/// Rewrites the running executable's shortcut with the given hotkey ("Ctrl + Shift + B");
		/// an empty string clears it. No-op if no matching shortcut is found or the file can't be
		/// edited (e.g. running unpacked, where no shortcut exists).
		/// </summary>
		public static void Sync(string shortcutString)
		{
			try
			{
				ApplyHotkeyToShortcuts(ParseHotkey(shortcutString));
			}
			catch (Exception)
			{
				// Best-effort: shortcut cosmetics never break the app.
			}
		}

		private static void ApplyHotkeyToShortcuts(string lnkHotkey)
		{
			string exeFile;
			try
			{
				// MainModule can throw (for example access denied) or be null; either case means
				// no executable name to match, so the sync stops quietly.
				exeFile = Path.GetFileName(Process.GetCurrentProcess().MainModule?.FileName);
			}
			catch (Exception)
			{
				exeFile = null;
			}

			if (string.IsNullOrEmpty(exeFile)) return;

			var progId = Type.GetTypeFromProgID("WScript.Shell");
			if (progId is null) return;

			dynamic shell = Activator.CreateInstance(progId);
			try
			{
				// The name filter runs first so only likely files are opened through COM; the
				// target check then drops same-named shortcuts that point elsewhere.
				var candidates = EnumerateShortcutFiles(exeFile).Where(p => ShortcutTargetMatches(shell, p, exeFile)).ToList();

				if (candidates.Count == 0) return;

				// Shortcuts in a Startup folder only launch the app at login; the hotkey goes to
				// the first shortcut outside them and is cleared on every other one.
				var startupFolders = GetStartupFolders();
				// Null when every candidate sits in a Startup folder; then no path equals it and
				// the hotkey is cleared on all of them.
				string id = candidates
					.FirstOrDefault(p => !IsInFolders(p, startupFolders));

				foreach (var path in candidates)
				{
					// Exactly one shortcut keeps the hotkey, since duplicates would compete for
					// the same key combination.
					string desired = string.Equals(path, id, StringComparison.OrdinalIgnoreCase)
						? lnkHotkey
						: string.Empty;
					EnsureShortcutHotkey(shell, path, desired);
				}
			}
			finally
			{
				// Release the WScript.Shell COM object.
				Marshal.FinalReleaseComObject(shell);
			}
		}

		/// <summary>
		/// True when the shortcut's target file name is the running executable's.
		/// </summary>
		private static bool ShortcutTargetMatches(dynamic shell, string path, string exeFile)
		{
			dynamic sc = null;
			try
			{
				sc = shell.CreateShortcut(path);
				string target = sc.TargetPath as string;

				return !string.IsNullOrEmpty(target)
					&& string.Equals(Path.GetFileName(target), exeFile, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				// Unreadable shortcut — skip it.
				return false;
			}
			finally
			{
				if (sc != null) Marshal.FinalReleaseComObject(sc);
			}
		}

		/// <summary>
		/// Sets (or clears, with an empty string) the shortcut's hotkey, rewriting the .lnk only
		/// when the value actually changes.
		/// </summary>
		private static void EnsureShortcutHotkey(dynamic shell, string path, string desired)
		{
			dynamic sc = null;
			try
			{
				sc = shell.CreateShortcut(path);

				// A shortcut without a hotkey reads back as empty or null; treating both as empty
				// avoids rewriting unchanged files.
				if (!string.Equals(sc.Hotkey as string ?? string.Empty, desired, StringComparison.OrdinalIgnoreCase))
				{
					sc.Hotkey = desired;
					sc.Save();
				}
			}
			catch (Exception)
			{
				// A per-shortcut failure doesn't justify giving up on the rest.
			}
			finally
			{
				if (sc != null) Marshal.FinalReleaseComObject(sc);
			}
		}

		/// <summary>
		/// Shell folders a launch-at-login shortcut lives in — the per-user and all-users
		/// Startup folders.
		/// </summary>
		private static string[] GetStartupFolders()
		{
			return new[]
				{
					Environment.GetFolderPath(Environment.SpecialFolder.Startup),
					Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup)
				}
				.Where(r => !string.IsNullOrEmpty(r))
				.Select(r => r.TrimEnd('\\'))
				.ToArray();
		}

		private static bool IsInFolders(string path, string[] folders)
		{
			// Both sides have trailing backslashes trimmed so "…\Startup\" and "…\Startup" compare
			// equal.
			string folder = Path.GetDirectoryName(path)?.TrimEnd('\\');

			return folder != null && folders.Any(r => string.Equals(folder, r, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Shortcut files in the per-user and all-users Start Menu whose name matches the
		/// running executable's.
		/// </summary>
		private static IEnumerable<string> EnumerateShortcutFiles(string exeFile)
		{
			string shortcutName = Path.GetFileNameWithoutExtension(exeFile);

			foreach (var folder in new[] { Environment.SpecialFolder.StartMenu, Environment.SpecialFolder.CommonStartMenu })
			{
				string dir = Environment.GetFolderPath(folder);

				if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
					continue;

				// SearchOption.AllDirectories also finds shortcuts in program subfolders of the
				// Start Menu; a folder that cannot be read throws and ends the whole sync through
				// the outer catch.
				foreach (var path in Directory.EnumerateFiles(dir, "*.lnk", SearchOption.AllDirectories)
					.Where(p => string.Equals(Path.GetFileNameWithoutExtension(p), shortcutName, StringComparison.OrdinalIgnoreCase)))
				{
					yield return path;
				}
			}
		}

		/// <summary>
		/// Converts a readable hotkey like "Ctrl + Shift + Q" into the .lnk HotKey value, e.g.
		/// "CTRL+SHIFT+Q". Returns empty if the string can't be parsed (key missing or not
		/// assigned) — a .lnk hotkey requires a trailing key.
		/// </summary>
		private static string ParseHotkey(string shortcutString)
		{
			if (string.IsNullOrWhiteSpace(shortcutString)) return string.Empty;

			var parts = shortcutString
				.Split('+')
				.Select(p => p.Trim())
				.Where(p => p.Length > 0)
				.ToArray();

			// A hotkey needs at least one modifier plus a key, so "Q" alone or "Ctrl" alone yields
			// empty.
			if (parts.Length < 2) return string.Empty;

			// .lnk modifier tokens, in the order they appear in the input.
			var mods = new List<string>();

			// Every part but the last must be a modifier; any other token, such as "Win", rejects
			// the whole string.
			for (int i = 0; i < parts.Length - 1; i++)
			{
				switch (parts[i].ToLowerInvariant())
				{
					case "ctrl":
					case "control":
						// Duplicates are skipped, so "Ctrl + Control + Q" gives "CTRL+Q".
						if (!mods.Contains("CTRL")) mods.Add("CTRL");

						break;

					case "alt":
						if (!mods.Contains("ALT")) mods.Add("ALT");

						break;

					case "shift":
						if (!mods.Contains("SHIFT")) mods.Add("SHIFT");

						break;

					default:
						return string.Empty;
				}
			}

			if (mods.Count == 0) return string.Empty;

			string key = NormalizeKey(parts[parts.Length - 1]);
			if (key is null) return string.Empty;

			// Modifiers keep input order: "Shift + Ctrl + b" gives "SHIFT+CTRL+B".
			return string.Join("+", mods) + "+" + key;
		}

		/// <summary>
		/// Maps one key name to its .lnk token, or null if it can't be expressed in a hotkey
		/// (only F1-F24, letters and digits are accepted).
		/// </summary>
		private static string NormalizeKey(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;

			// "F12" gives "F12" and "f5" gives "F5"; "F0" or "F25" fail the range and fall through
			// to null.
			if (name.Length >= 2 && char.ToUpperInvariant(name[0]) == 'F' &&
			    int.TryParse(name.Substring(1), out int fn) && fn >= 1 && fn <= 24)
			{
				return "F" + fn;
			}

			if (name.Length == 1 && char.IsLetter(name[0])) return name.ToUpperInvariant();

			// Accepts the "D"-prefixed digit form, so "D7" gives "7".
			if (name.Length == 2 && char.ToUpperInvariant(name[0]) == 'D' && char.IsDigit(name[1]))
				return name[1].ToString();

			if (name.Length == 1 && char.IsDigit(name[0])) return name;

			return null;
		}
	}
}
