using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

/// <summary>
/// Registers the program with Windows through its installer's updater: "apply update" runs the
/// updater (Update.exe next to the program's version folder), which installs the Explorer
/// integration and records the installation under the current user's Uninstall key; "reset and
/// restart" removes that record and starts the program again.
/// </summary>
public static class UpdateHelper
{
    private const string UninstallKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\DalmeLio";

    /// <summary>
    /// True when the installation is recorded in the registry (the updater has run).
    /// </summary>
    public static bool IsRegisteredInRegistry()
    {
        if (!OperatingSystem.IsWindows())
        {
            return false;
        }

        using var key = Registry.CurrentUser.OpenSubKey(UninstallKeyPath);
        return key != null;
    }

    /// <summary>
    /// Runs the updater on the program's own package. Nothing happens for a portable copy (no
    /// updater).
    /// </summary>
    public static void ApplyUpdate()
    {
        var updater = UpdaterPath();
        if (updater == null)
        {
            return;
        }

        Process.Start(new ProcessStartInfo(updater, "--update \"" + Path.GetDirectoryName(updater) + "\"") { UseShellExecute = false });
    }

    /// <summary>
    /// Forgets the installation record and restarts the program.
    /// </summary>
    public static void ResetAndRestart()
    {
        if (OperatingSystem.IsWindows())
        {
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKeyPath, false);
        }

        Squirrel.UpdateManager.RestartApp();
    }

    private static string UpdaterPath()
    {
        var baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        var installRoot = Path.GetDirectoryName(baseDir);
        if (installRoot == null)
        {
            return null;
        }

        var updater = Path.Combine(installRoot, "Update.exe");
        return File.Exists(updater) ? updater : null;
    }
}
