/*
 * Looks up storage entries by account path and enforces preconditions before callers act on them:
 * local-account access, directory type, and refusal of virtual entry types. Every failure is a
 * CodedException built from looked-up code and message strings. Path resolution returns null or
 * throws on a miss depending on its flag, and rewrites FullName to the resolved casing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using DalmeLio.Core.Base;
using DalmeLio.Core.Models;

using KVP = System.Collections.Generic.KeyValuePair<DalmeLio.Core.Models.FileEntryBase, System.String>;

internal static partial class FileEntryOperations
{
    public static async Task<KVP> GetParentAndNameAsync(AccountPath itemId)
    {
        ValidateLocalFilesAccess(itemId);

        if (itemId.HasFileId())
        throw new CodedException
        (
            StringTable.Lookup(-1905527255), StringTable.Lookup(-1905537123)
        );

        // Rejects the root or an empty path, and a null Path also lands here. The root is
        // recognised by the same looked-up constant that is used below as the parent of top-level
        // items.
        if (itemId.Path == StringTable.Lookup(-1905528287) || String.IsNullOrEmpty(itemId.Path))
        throw new CodedException
        (
            StringTable.Lookup(-1905527255), StringTable.Lookup(-1905537276)
        );

        // Splits at the last slash, so "/a/b/c.txt" gives parent "/a/b" and name "c.txt". For "/a"
        // (slash at 0), or a path with no slash, the root constant becomes the parent. Despite its
        // name, parentItemId holds the item's own final segment.
        var last_slash = itemId.Path.LastIndexOf('/');
        var parentPath = last_slash <= 0 ? StringTable.Lookup(-1905528287) : itemId.Path.Substring(0, last_slash);
        var parentItemId = itemId.Path.Substring(last_slash + 1);
        var parentEntry = await GetEntryAsync(itemId.WithPath(parentPath), false);

        // A missing parent is reported with both the parent path and the child name.
        if (parentEntry == null)
        throw new CodedException
        (
            StringTable.Lookup(-1905537928), StringTable.Lookup(-1905537238) + itemId.WithPath(parentPath)?.ToString() +
            StringTable.Lookup(-1905537217) + parentItemId + StringTable.Lookup(-1905538854)
        );

        KVP ret = new KVP(parentEntry, parentItemId);

        return ret;
    }

    public static async Task<FileEntryBase> GetDirectoryAsync(AccountPath itemId)
    {
        FileEntryBase entry = await GetEntryAsync(itemId, true);

        if (!entry.IsDirectory)
        throw new CodedException(StringTable.Lookup(-1905537378), StringTable.Lookup(-1905525114) + itemId?.ToString() + StringTable.Lookup(-1905537357));

        return entry;
    }

    public static async Task<FileEntryBase> GetDirectoryEntryAsync(AccountPath itemId)
    {
        FileEntryBase entry = await GetEntryAsync(itemId, false);

        // When the entry is missing, a path whose name looks like a file gets its own message
        // naming that file, instead of the generic missing-directory message.
        if (entry == null)
        {
            if (IsLikelyFilePath(itemId))
            throw new CodedException(StringTable.Lookup(-1905537928), StringTable.Lookup(-1905538033) + itemId?.ToString() +
                StringTable.Lookup(-1905538009) + Path.GetFileName(itemId.Path ?? String.Empty) + StringTable.Lookup(-1905537704));

            throw new CodedException(StringTable.Lookup(-1905537928), StringTable.Lookup(-1905537776) + itemId?.ToString() + StringTable.Lookup(-1905537743));
        }

        if (!entry.IsDirectory)
        throw new CodedException(StringTable.Lookup(-1905537378), StringTable.Lookup(-1905538033) + itemId?.ToString() + StringTable.Lookup(-1905537357));

        // Entries that pass the directory check are still refused here if they are of a virtual
        // type; GetDirectoryAsync does not apply this check.
        ThrowIfVirtual(entry, itemId, StringTable.Lookup(-1905537454));

        return entry;
    }

    internal static void RequireNotVirtual(FileEntryBase fileEntry, AccountPath itemId, String operation)
    {
        ThrowIfVirtual(fileEntry, itemId, operation);
    }

    private static Boolean IsLikelyFilePath(AccountPath itemId)
    {
        // This heuristic looks at the last segment after trailing slashes are trimmed. The dot
        // must be neither first nor last, and the extension must be 1 to 5 letters or digits.
        // "report.pdf" passes, while ".profile", "name.", "data.backup1" and "a.b-c" all fail.
        String name = itemId == null ? null : Path.GetFileName((itemId.Path ?? String.Empty).TrimEnd('/', '\\'));

        if (String.IsNullOrEmpty(name))
            return false;

        var last_dot = name.LastIndexOf('.');

        if (last_dot <= 0 || last_dot == name.Length - 1)
            return false;

        String extension = name.Substring(last_dot + 1);

        if (extension.Length <= 5)
            return extension.All(Char.IsLetterOrDigit);

        return false;
    }

    private static void ThrowIfVirtual(FileEntryBase fileEntry, AccountPath itemId, String operation)
    {
        // The method returns for every type except these five, which are refused with the caller's
        // operation text leading the message.
        if (fileEntry.Type != StorageEntryType.Drive
            && fileEntry.Type != StorageEntryType.Account
            && fileEntry.Type != StorageEntryType.Share
            && fileEntry.Type != StorageEntryType.Bookmark
            && fileEntry.Type != StorageEntryType.SpecialFolder)
            return;

        throw new CodedException(StringTable.Lookup(-1905538990), operation + StringTable.Lookup(-1905538966) + itemId?.ToString() + StringTable.Lookup(-1905538955));
    }

    public static Boolean IsForeignAccount(int accountId)
    {
        // When local files are allowed, every id counts as foreign. Otherwise an id is foreign
        // when there is no local account or when the id differs from the local account's.
        if (McpEnvironment.AllowLocalFiles)
            return true;

        AccountBase localAccount = AccountsProvider.Instance?.LocalAccount;

        return localAccount == null || localAccount.ID != accountId;
    }

    private static void ValidateLocalFilesAccess(AccountPath itemId)
    {
        if (itemId.IsLocalAccount() && !McpEnvironment.AllowLocalFiles)
        throw new CodedException(StringTable.Lookup(-1905538563), StringTable.Lookup(-1905538672));
    }

    private static async Task<FileEntryBase> GetItemByIdAsync(AccountPath itemId, ApiBase parent)
    {
        if (parent.SupportsItemIdReference == false)
        throw new CodedException(StringTable.Lookup(-1905527255), StringTable.Lookup(-1905525114) + itemId.GetAccount().Title + StringTable.Lookup(-1905537887));

        FileEntryBase fileEntry = await parent.GetItemById(itemId.GetFileId());

        if (fileEntry == null)
        throw new CodedException(StringTable.Lookup(-1905537963), StringTable.Lookup(-1905537947) + itemId?.ToString());

        return fileEntry;
    }

    private static async Task<FileEntryBase> ResolvePathAsync(AccountPath itemId, ApiBase parent, Boolean throwIfNotFound)
    {
        FileEntryBase fileEntry = await parent.ResolvePath(itemId.Path);

        if (fileEntry == null)
        {
            if (throwIfNotFound == false)
                return null;

            throw new CodedException(StringTable.Lookup(-1905537963), StringTable.Lookup(-1905537947) + itemId?.ToString());
        }

        // FullName becomes the requested path, with its last segment recased to the entry's name
        // when the two differ only by case.
        fileEntry.FullName = CorrectPathByCase(itemId.Path, fileEntry.Name);

        return fileEntry;
    }

    private static String CorrectPathByCase(String path, String name)
    {
        if (String.IsNullOrEmpty(path) || String.IsNullOrEmpty(name))
            return path;

        var last_slash = path.LastIndexOf('/');

        if (last_slash < 0)
            return path;

        String currentName = path.Substring(last_slash + 1);

        // For example, "/Docs/readme.TXT" with name "README.txt" becomes "/Docs/README.txt". A
        // name that differs by more than case, a trailing slash, or a path with no slash leaves
        // the path unchanged.
        if (currentName.Length == 0 || String.Equals(currentName, name, StringComparison.Ordinal))
            return path;

        if (!String.Equals(currentName, name, StringComparison.OrdinalIgnoreCase))
            return path;

        return path.Substring(0, last_slash + 1) + name;
    }
}
