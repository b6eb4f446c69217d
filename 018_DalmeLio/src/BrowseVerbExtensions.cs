/*
 * Extension helpers that test a BrowseVerb's inputs against the local file system and resolve
 * paths to browser items through the local account's connection manager. The directory, file and
 * empty checks treat a null verb as absent input. The two item getters differ only in backslash
 * trimming and in the flag they pass to GetItemByPath.
 */
using System;
using System.IO;
using System.Linq;

using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Models.CommandLineVerbs;

public static partial class BrowseVerbExtensions
{
    public static Boolean LocalPathIsDirectory(this BrowseVerb verb)
    {
        // Trailing backslashes are stripped before Directory.Exists, and IsDriveRoot is consulted
        // only when that check fails.
        if (String.IsNullOrEmpty(verb?.LocalPath))
            return false;

        return Directory.Exists(verb.LocalPath?.TrimEnd('\\')) || IsDriveRoot(verb.LocalPath);
    }

    public static Boolean LocalPathIsFile(this BrowseVerb verb)
    {
        return !String.IsNullOrEmpty(verb?.LocalPath) && File.Exists(verb.LocalPath);
    }

    public static Boolean HasShellItem(this BrowseVerb verb)
    {
        return ServerAddressResolver.ParseServerAddress(verb?.LocalPath) != null;
    }

    public static Boolean CreateDocumentDirectoryExists(this BrowseVerb verb)
    {
        if (String.IsNullOrEmpty(verb?.CreateDocumentAt))
            return false;

        return Directory.Exists(verb.CreateDocumentAt?.TrimEnd('\\'));
    }

    public static Boolean IsEmptyVerb(this BrowseVerb verb)
    {
        if (verb == null)
            return true;

        // The verb is empty only when all five inputs are unset; a path, folder id, settings page
        // or the add-storage flag each makes it non-empty.
        return String.IsNullOrEmpty(verb.LocalPath)
            && String.IsNullOrEmpty(verb.CreateDocumentAt)
            && String.IsNullOrEmpty(verb.FolderId)
            && !verb.OpenAddStorageDialog
            && String.IsNullOrEmpty(verb.SettingsPageToOpen);
    }

    public static BrowserItemViewModel GetBrowserItem(this IAccountsService accounts, String path)
    {
        return BrowserItem.Create(ConnectionManagerProvider.GetConnectionManager(accounts.LocalAccount).GetItemByPath(path, false));
    }

    public static BrowserItemViewModel GetBrowserItemTrimmed(this IAccountsService accounts, String path)
    {
        return BrowserItem.Create(ConnectionManagerProvider.GetConnectionManager(accounts.LocalAccount).GetItemByPath(path?.TrimEnd('\\'), true));
    }

    private static Boolean IsDriveRoot(String path)
    {
        return DriveInfo.GetDrives().Any(drive => MatchesDrive(drive, path));
    }
}
