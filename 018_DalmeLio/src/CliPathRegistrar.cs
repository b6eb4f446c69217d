/*
 * Adds or removes the application's parent folder on the current user's PATH in the registry,
 * writing a text marker file into that folder on add and deleting it on remove.
 * AddCliToPathIfEnabled reads the saved setting and routes through UpdatePath to AddToPath or
 * RemoveFromPath. Each of those resolves the folder, edits the HKCU Environment Path value, then
 * broadcasts WM_SETTINGCHANGE so running programs can reload the environment. Entries are matched
 * case-insensitively, ignoring surrounding spaces and trailing backslashes, so repeated adds do
 * not duplicate an entry.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using DalmeLio.Core.Base;
using DalmeLio.Models;
public static class CliPathRegistrar
{
    private const string EnvKey = "Path";
    private const string CliFolderFileName = "ftpiecli.folder";

    public static void AddToPath()
    {
        var folder = GetAppFolderPath();
        // A null result means the assembly location had no directory; nothing is changed and no
        // broadcast is sent.
        if (string.IsNullOrEmpty(folder)) return;

        try { WriteMarker(folder); }
        catch { /* the marker is only informational; PATH is still updated */ }
        // Registry failures here are not caught, so they reach the caller; AddCliToPathIfEnabled
        // is the entry point that swallows them.
        AddToUserPath(folder);
        // Sent after the registry write so that windows reacting to the message read the updated
        // value.
        BroadcastEnvChange();
    }

    public static void RemoveFromPath()
    {
        var folder = GetAppFolderPath();
        if (string.IsNullOrEmpty(folder)) return;

        RemoveFromUserPath(folder);
        TryDeleteMarker(folder);
        BroadcastEnvChange();
    }

    public static void UpdatePath(bool addToPath)
    {
        if (addToPath) AddToPath();
        else RemoveFromPath();
    }

    public static void AddCliToPathIfEnabled()
    {
        try
        {
            // Defaults to adding: a missing provider, missing settings or a throwing lookup all
            // leave this true.
            var addToPath = true;
            try
            {
                var settings = SettingsProvider.Instance?.GetSettings<SettingsCommon>();
                addToPath = settings?.AddCliToPath ?? true;
            }
            catch { /* settings not ready yet - keep default */ }

            UpdatePath(addToPath);
        }
        catch { /* never crash app startup due to CLI PATH housekeeping */ }
    }

    private static string GetAppFolderPath()
    {
        // The folder returned is the parent of the assembly's directory, e.g. an assembly in
        // ...\app\bin yields ...\app.
        var exePath = Assembly.GetExecutingAssembly().Location;
        var folder = Path.GetDirectoryName(exePath);
        if (string.IsNullOrEmpty(folder)) return null;
        var parent = Directory.GetParent(folder);
        return parent?.FullName;
    }

    private static string GetMarkerPath(string folder)
    {
        return Path.Combine(folder, CliFolderFileName);
    }

    private static void WriteMarker(string folder)
    {
        var markerPath = GetMarkerPath(folder);
        var lines = new[]
        {
            "This folder should be added to PATH if you want to run ftpiecli from command line",
            "",
            "Example (PowerShell (6.2)):",
            "",
            "$folderPath = (Join-Path (Split-Path ((Get-ItemProperty \"HKLM:\\Software\\Clients\\StartMenuInternet\\DalmeLio\\Capabilities\").ApplicationIcon.Split(',')[0])(\"..\\\")) -Resolve)",
            "[Environment]::SetEnvironmentVariable(\"Path\", (Get-ItemPropertyValue -Path HKCU:\\Environment -Name Path).Replace(\";$folderPath\", \"\").Replace($folderPath, \"\"))",
            "[Environment]::SetEnvironmentVariable(\"Path\", (Get-ItemPropertyValue -Path HKCU:\\Environment -Name Path) + \";$folderPath\")",
            "",
            "# see console to verify added path value",
            "$env:Path",
            "",
            "# to test",
            "ftpiecli",
        };
        File.WriteAllText(markerPath, string.Join(Environment.NewLine, lines) + Environment.NewLine);
    }

    private static void TryDeleteMarker(string folder)
    {
        try
        {
            var markerPath = GetMarkerPath(folder);
            if (File.Exists(markerPath))
                File.Delete(markerPath);
        }
        catch { /* no need to crash for marker cleanup failure */ }
    }

    private static void AddToUserPath(string folder)
    {
        using var keyRootUser = Registry.CurrentUser.OpenSubKey("Environment", writable: true)
                                ?? Registry.CurrentUser.CreateSubKey("Environment");
        // Read without expanding %VAR% references so they are written back untouched; a missing or
        // non-string value becomes empty.
        var current = keyRootUser.GetValue(EnvKey, string.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames) as string
                      ?? string.Empty;

        if (ContainsPath(current, folder)) return;

        // Trailing separators are collapsed before appending: "A;B;" becomes "A;B;folder", and an
        // empty value becomes just "folder".
        var updated = current.Length == 0
            ? folder
            : current.TrimEnd(';') + ";" + folder;

        // Stored as ExpandString so %VAR% entries keep expanding when the environment is built.
        keyRootUser.SetValue(EnvKey, updated, RegistryValueKind.ExpandString);
    }

    private static void RemoveFromUserPath(string folder)
    {
        using var keyRootUser = Registry.CurrentUser.OpenSubKey("Environment", writable: true);
        // No Environment key means there is nothing to remove; unlike the add path, the key is not
        // created here.
        if (keyRootUser == null) return;

        var current = keyRootUser.GetValue(EnvKey, string.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames) as string
                      ?? string.Empty;
        if (current.Length == 0) return;

        // Every matching entry is dropped, including duplicates; other entries, even empty ones
        // between ";;", are kept in their order.
        var updatedEntries = current.Split(';')
            .Where(entry => !PathEquals(entry, folder))
            .ToArray();

        keyRootUser.SetValue(EnvKey, string.Join(";", updatedEntries), RegistryValueKind.ExpandString);
    }

    private static bool ContainsPath(string pathValue, string folder)
    {
        return pathValue.Split(';')
            .Any(entry => PathEquals(entry, folder));
    }

    private static bool PathEquals(string a, string b)
    {
        // Comparison is textual only: "C:\Tools\ " is trimmed to "C:\Tools" and matches
        // "c:\tools", but a %VAR% form never matches its expanded path.
        var normalizedA = a.Trim().TrimEnd('\\');
        var normalizedB = b.Trim().TrimEnd('\\');
        return string.Equals(normalizedA, normalizedB, StringComparison.OrdinalIgnoreCase);
    }

    private static void BroadcastEnvChange()
    {
        try
        {
            IntPtr result;
            // Broadcast to all top-level windows with the "Environment" section; SMTO_ABORTIFHUNG
            // and the 5000 ms timeout keep a hung window from blocking, and the result is ignored.
            SendMessageTimeout(
                new IntPtr(HWND_BROADCAST),
                WM_SETTINGCHANGE,
                IntPtr.Zero,
                "Environment",
                SMTO_ABORTIFHUNG,
                5000,
                out result);
        }
        catch { /* ignore broadcast failures */ }
    }

    private const int HWND_BROADCAST = 0xffff;
    private const uint WM_SETTINGCHANGE = 0x001a;
    private const uint SMTO_ABORTIFHUNG = 0x0002;

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern IntPtr SendMessageTimeout(
        IntPtr hWnd, uint Msg, IntPtr wParam, string lParam, uint fuFlags, uint uTimeout, out IntPtr lpdwResult);
}
