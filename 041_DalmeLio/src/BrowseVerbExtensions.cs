/*
 * Extension helpers that check a BrowseVerb's targets against the local file system, and resolve
 * paths to browser items through the local account's connection manager. The folder and file
 * checks return false for a null verb or an empty path instead of throwing. HasNoTarget treats a
 * null verb as having no target.
 */
using System;
using System.IO;
using System.Linq;

using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using DalmeLio.Models.CommandLineVerbs;

public static class BrowseVerbExtensions
{
    public static bool LocalPathIsFolder(this BrowseVerb verb)
    {
        // Trailing backslashes are trimmed for the directory test. The untrimmed path is also
        // compared with the drive names, so a root given as C:\ is still accepted.
        if (!string.IsNullOrEmpty(verb?.LocalPath))
            return Directory.Exists(verb.LocalPath?.TrimEnd('\\')) || IsDriveRoot(verb.LocalPath);

        return false;
    }

    public static bool LocalPathIsFile(this BrowseVerb verb)
    {
        return !string.IsNullOrEmpty(verb?.LocalPath) && File.Exists(verb.LocalPath);
    }

    public static bool CreateDocumentFolderExists(this BrowseVerb verb)
    {
        if (!string.IsNullOrEmpty(verb?.CreateDocumentAt))
            return Directory.Exists(verb.CreateDocumentAt?.TrimEnd('\\'));

        return false;
    }

    /// <summary>
    /// True only when none of the five target options is set: local path, document location, folder
    /// id, add-storage flag and settings page.
    /// </summary>
    public static bool HasNoTarget(this BrowseVerb verb)
    {
        if (verb == null)
            return true;

        return string.IsNullOrEmpty(verb.LocalPath)
            && string.IsNullOrEmpty(verb.CreateDocumentAt)
            && string.IsNullOrEmpty(verb.FolderId)
            && !verb.OpenAddStorageDialog
            && string.IsNullOrEmpty(verb.SettingsPageToOpen);
    }

    public static BrowserItemViewModel GetItemByPathUntrimmed(this IAccountsService accountsService, string path)
    {
        // Passes the path exactly as given, with false as the second argument.
        return BrowserItem.Create(ConnectionManagerProvider.GetConnectionManager(accountsService.LocalAccount).GetItemByPath(path, false));
    }

    public static BrowserItemViewModel GetItemByPathTrimmed(this IAccountsService accountsService, string path)
    {
        // Strips trailing backslashes before the lookup and passes true. A null path stays null.
        return BrowserItem.Create(ConnectionManagerProvider.GetConnectionManager(accountsService.LocalAccount).GetItemByPath(path?.TrimEnd('\\'), true));
    }

    private static bool IsDriveRoot(string rootPath)
    {
        // The comparison is exact apart from case, so c:\ matches drive C:\ but C: without the
        // backslash does not.
        return DriveInfo.GetDrives().Any(drive => string.Equals(drive.Name, rootPath, StringComparison.OrdinalIgnoreCase));
    }
}
