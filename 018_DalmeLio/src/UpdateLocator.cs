/*
 * Finds an installation root as the parent of a version-named folder that holds the running
 * program, confirmed by a marker file in that root, and keeps a copy of an updater file there.
 * TryInstallUpdater copies the file from the base directory when the root lacks it or its file
 * version differs, while FindInstalledUpdater only reports an existing copy. Both return null on
 * any failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

internal static class UpdateLocator
{
    public static string TryInstallUpdater()
    {
        try
        {
            string rootDirectory = GetRootDirectory();
            if (rootDirectory == null)
                return null;

            string sourcePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.Lookup(-1905525022));
            if (!File.Exists(sourcePath))
                return null;

            string targetPath = Path.Combine(rootDirectory, StringTable.Lookup(-1905525022));
            if (NeedsCopy(sourcePath, targetPath))
                File.Copy(sourcePath, targetPath, true);

            // The target path is returned only if a file exists there after the copy attempt.
            return File.Exists(targetPath) ? targetPath : null;
        }
        catch (Exception exception)
        {
            ErrorLogger.WriteErrorLog(StringTable.Lookup(-1905527195), exception);
            return null;
        }
    }

    public static string FindInstalledUpdater()
    {
        try
        {
            string rootDirectory = GetRootDirectory();
            if (rootDirectory == null)
                return null;

            string path = Path.Combine(rootDirectory, StringTable.Lookup(-1905525022));
            return File.Exists(path) ? path : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static string GetRootDirectory()
    {
        // Falls back to the base directory when there is no entry assembly; that path ends with a
        // separator, so GetDirectoryName strips only the separator, and both sources give the
        // program's own folder.
        string versionDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? AppDomain.CurrentDomain.BaseDirectory);
        if (string.IsNullOrEmpty(versionDirectory))
            return null;

        versionDirectory = versionDirectory.TrimEnd(Path.DirectorySeparatorChar);
        if (!IsVersionFolder(Path.GetFileName(versionDirectory)))
            return null;

        string rootDirectory = Path.GetDirectoryName(versionDirectory);
        if (string.IsNullOrEmpty(rootDirectory))
            return null;

        if (!File.Exists(Path.Combine(rootDirectory, StringTable.Lookup(-1905527283))))
            return null;

        return rootDirectory;
    }

    private static bool IsVersionFolder(string folderName)
    {
        // After a case-insensitive prefix match, the characters from index 4 on must parse as a
        // Version, which needs at least two components: a remainder of 1.2.3 passes, 12 alone
        // fails.
        if (string.IsNullOrEmpty(folderName) || !folderName.StartsWith(StringTable.Lookup(-1905527268), StringComparison.OrdinalIgnoreCase))
            return false;

        Version version;
        return Version.TryParse(folderName.Substring(4), out version);
    }

    private static bool NeedsCopy(string sourcePath, string targetPath)
    {
        // A missing target always needs a copy; otherwise any difference in FileVersion strings,
        // older or newer, triggers an overwrite, two absent versions compare equal, and an
        // unreadable version forces a copy.
        if (!File.Exists(targetPath))
            return true;

        try
        {
            string sourceVersion = FileVersionInfo.GetVersionInfo(sourcePath).FileVersion;
            string targetVersion = FileVersionInfo.GetVersionInfo(targetPath).FileVersion;
            return !string.Equals(sourceVersion, targetVersion, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return true;
        }
    }
}
