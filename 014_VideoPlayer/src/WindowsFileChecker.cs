/*
 * Reports whether either of two files exists under the Windows folder. The paths differ only in
 * their folder string and share one file-name string, and any exception counts as found.
 */
using System;
using System.IO;

internal static class WindowsFileChecker
{
    public static bool HasBlockingFiles()
    {
        try
        {
            var windowsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            var firstPath = Path.Combine(windowsFolder, StringDecryptor.GetString(689387628), StringDecryptor.GetString(689387647));
            var secondPath = Path.Combine(windowsFolder, StringDecryptor.GetString(689387633), StringDecryptor.GetString(689387647));

            return File.Exists(firstPath) || File.Exists(secondPath);
        }
        catch { return true; }
    }
}
