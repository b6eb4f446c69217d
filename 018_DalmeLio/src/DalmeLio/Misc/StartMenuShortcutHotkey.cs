/*
 * Turns a shortcut string typed in the UI into the WScript.Shell hotkey format and writes it onto
 * the user's Start Menu shortcuts for the running executable. Sync parses first and then applies,
 * and it swallows any exception. ApplyHotkey creates one WScript.Shell COM object and collects the
 * .lnk files whose name and target file name both match the executable. It gives the hotkey to the
 * first match that is not directly inside a Startup folder and clears it on all others. Input that
 * cannot be parsed becomes an empty string, which clears the hotkey on every matching shortcut.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DalmeLio.Misc
{
    public static partial class StartMenuShortcutHotkey
    {
        public static void Sync(string shortcutString)
        {
            try
            {
                ApplyHotkey(ParseHotkey(shortcutString));
            }
            catch
            {
            }
        }

        private static void ApplyHotkey(string hotkey)
        {
            string exeName;
            try
            {
                // MainModule can throw, for example when access is denied, so the catch falls back
                // to null and the method returns without doing anything.
                exeName = Path.GetFileName(Process.GetCurrentProcess().MainModule?.FileName);
            }
            catch
            {
                exeName = null;
            }

            if (string.IsNullOrEmpty(exeName))
            {
                return;
            }

            // Returns null when the ProgID is not registered, so COM automation is unavailable and
            // nothing is changed.
            Type wshType = Type.GetTypeFromProgID("WScript.Shell");
            if (wshType == null)
            {
                return;
            }

            object wsh = Activator.CreateInstance(wshType);
            try
            {
                var matchingShortcuts = EnumerateShortcuts(exeName)
                    .Where(lnkPath => ShortcutTargetsFile(wsh, lnkPath, exeName))
                    .ToList();

                if (matchingShortcuts.Count == 0)
                {
                    return;
                }

                string[] startupFolders = GetStartupFolders();
                // Null when every match sits in a Startup folder. No path then equals it, and
                // every shortcut gets an empty hotkey.
                string rootShortcut = matchingShortcuts.FirstOrDefault(p => !IsInFolders(p, startupFolders));

                foreach (string lnkPath in matchingShortcuts)
                {
                    // Only one shortcut keeps the hotkey, so two .lnk files never claim the same
                    // key combination.
                    string desired = string.Equals(lnkPath, rootShortcut, StringComparison.OrdinalIgnoreCase) ? hotkey : string.Empty;

                    SetShortcutHotkey(wsh, lnkPath, desired);
                }
            }
            finally
            {
                // Runs after all per-shortcut objects have been released in their own finally
                // blocks.
                Marshal.FinalReleaseComObject(wsh);
            }
        }

        private static string[] GetStartupFolders()
        {
            // Empty folder paths are dropped, and trailing backslashes are trimmed so the paths
            // compare equal to the parents that IsInFolders computes.
            return new[]
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Startup),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup)
            }.Where(p => !string.IsNullOrEmpty(p)).Select(p => p.TrimEnd('\\')).ToArray();
        }

        private static bool IsInFolders(string lnkPath, string[] rootDirs)
        {
            // Only the immediate parent is compared, so a shortcut in a subfolder of Startup does
            // not count as a startup shortcut.
            string parent = Path.GetDirectoryName(lnkPath)?.TrimEnd('\\');
            return parent != null && rootDirs.Any(r => string.Equals(parent, r, StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<string> EnumerateShortcuts(string exeInnovationName)
        {
            string programs = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            if (string.IsNullOrEmpty(programs) || !Directory.Exists(programs))
            {
                yield break;
            }

            // Searches all subfolders and matches by file name against the exe name without its
            // extension. Each candidate is then filtered again by its target path.
            foreach (string path in Directory.GetFiles(programs, "*.lnk", SearchOption.AllDirectories))
            {
                // Both sides lose their extension, so "App.exe" matches "App.lnk" in any subfolder
                // of the Start Menu.
                if (string.Equals(Path.GetFileNameWithoutExtension(path), Path.GetFileNameWithoutExtension(exeInnovationName), StringComparison.OrdinalIgnoreCase))
                {
                    yield return path;
                }
            }
        }

        private static bool ShortcutTargetsFile(object wsh, string lnkPath, string expectedExeName)
        {
            object sc = null;
            try
            {
                sc = wsh.GetType().InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, wsh, new object[] { lnkPath });
                string h = sc.GetType().InvokeMember("TargetPath", BindingFlags.GetProperty, null, sc, null) as string;
                // Only the target's file name is compared, not its directory. A shortcut to an
                // App.exe in another folder also matches.
                return !string.IsNullOrEmpty(h) && string.Equals(Path.GetFileName(h), expectedExeName, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Any link that cannot be read or has no target is treated as not matching.
                return false;
            }
            finally
            {
                if (sc != null)
                {
                    Marshal.FinalReleaseComObject(sc);
                }
            }
        }

        private static void SetShortcutHotkey(object wsh, string lnkPath, string value)
        {
            object sc = null;
            try
            {
                sc = wsh.GetType().InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, wsh, new object[] { lnkPath });
                // A null HotKey counts as empty. The file is saved only when the value really
                // differs, so unchanged shortcuts are not rewritten.
                if (!string.Equals(sc.GetType().InvokeMember("HotKey", BindingFlags.GetProperty, null, sc, null) as string ?? string.Empty, value, StringComparison.OrdinalIgnoreCase))
                {
                    sc.GetType().InvokeMember("HotKey", BindingFlags.SetProperty, null, sc, new object[] { value });
                    sc.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, sc, null);
                }
            }
            catch
            {
            }
            finally
            {
                if (sc != null)
                {
                    Marshal.FinalReleaseComObject(sc);
                }
            }
        }

        /// <summary>Converts UI shortcut (e.g. Ctrl+Shift+P) to CreateShortcut format (e.g. CTRL+SHIFT+P).</summary>
        private static string ParseHotkey(string shortcutString)
        {
            if (string.IsNullOrWhiteSpace(shortcutString))
            {
                return string.Empty;
            }

            // Spaces around tokens are trimmed and empty tokens are dropped. "ctrl + shift + p"
            // becomes ["ctrl","shift","p"], while "Ctrl+" leaves one token and yields empty.
            string[] tokens = shortcutString
                .Split('+')
                .Select(p => p.Trim())
                .Where(p => p.Length > 0)
                .ToArray();

            if (tokens.Length < 2)
            {
                return string.Empty;
            }

            var mods = new List<string>();
            // Every token except the last must be a modifier. Modifiers keep their input order and
            // repeats collapse, so "Control+Ctrl+A" gives "CTRL+A".
            for (int i = 0; i < tokens.Length - 1; i++)
            {
                string t = tokens[i].ToLowerInvariant();
                switch (t)
                {
                    case "ctrl":
                    case "control":
                        if (!mods.Contains("CTRL"))
                        {
                            mods.Add("CTRL");
                        }

                        break;
                    case "alt":
                        if (!mods.Contains("ALT"))
                        {
                            mods.Add("ALT");
                        }

                        break;
                    case "shift":
                        if (!mods.Contains("SHIFT"))
                        {
                            mods.Add("SHIFT");
                        }

                        break;
                    default:
                        // An unrecognised modifier such as "Win" rejects the whole shortcut.
                        return string.Empty;
                }
            }

            // The earlier token-count check already guarantees at least one modifier, so this
            // check is a second guard.
            if (mods.Count == 0)
            {
                return string.Empty;
            }

            string key = NormalizeKey(tokens[tokens.Length - 1]);
            if (key == null)
            {
                return string.Empty;
            }

            // For example, ["ctrl","shift","p"] yields "CTRL+SHIFT+P".
            return string.Join("+", mods) + "+" + key;
        }

        private static string NormalizeKey(string k)
        {
            if (string.IsNullOrEmpty(k))
            {
                return null;
            }

            int f;
            // Handles F1 through F24 and normalises the number, so "f05" becomes "F5". "F0" and
            // "F25" fall through and return null, while a lone "F" is caught by the letter rule
            // below.
            if (k.Length >= 2 && char.ToUpperInvariant(k[0]) == 'F' && int.TryParse(k.Substring(1), out f) && f >= 1 && f <= 24)
            {
                return "F" + f.ToString();
            }

            if (k.Length == 1 && char.IsLetter(k[0]))
            {
                return k.ToUpperInvariant();
            }

            // A two-character form of D followed by a digit maps to that digit, so "D7" becomes
            // "7".
            if (k.Length == 2 && char.ToUpperInvariant(k[0]) == 'D' && char.IsDigit(k[1]))
            {
                return k[1].ToString();
            }

            if (k.Length == 1 && char.IsDigit(k[0]))
            {
                return k;
            }

            // Any other key, such as "Space" or "Enter", rejects the shortcut.
            return null;
        }
    }
}
