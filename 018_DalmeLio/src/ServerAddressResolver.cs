/*
 * Maps an FTP-family address to a configured server account, then to the folder and file it names
 * on that account. Addresses are parsed and limited to four schemes. Accounts are matched by
 * protocol label, host, port and user. The path is made relative to the account's home, and its
 * parent folder is listed to find the entry. Any lookup failure falls back to the account's root
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using Serilog;

public static class ServerAddressResolver
{
    private static readonly string[] ServerAddressSchemes = new[]
    {
        AppConstants.NetworkSchemes.FTP,
        AppConstants.NetworkSchemes.FTPS,
        AppConstants.NetworkSchemes.FTPES,
        AppConstants.NetworkSchemes.SFTP
    };

    /// <summary>
    /// Returns null when parsing fails, when the scheme is not one of the four listed, or when the
    /// host is empty.
    /// </summary>
    public static ServerAddress ParseServerAddress(string value)
    {
        ServerAddress address = ServerAddress.Parse(value);
        if (address == null || !address.HasScheme(ServerAddressSchemes) || string.IsNullOrEmpty(address.Host))
        {
            return null;
        }

        return address;
    }

    /// <summary>
    /// Only SFTP gets its own label; FTP, FTPS and FTPES all map to DefaultSecureScheme.
    /// FindAccountForAddress compares account protocols against this label, not against the raw
    /// scheme.
    /// </summary>
    public static string GetSchemeLabel(ServerAddress address)
    {
        if (!address.HasScheme(new[] { AppConstants.NetworkSchemes.SFTP }))
        {
            return AppConstants.Login.DefaultSecureScheme;
        }

        return AppConstants.Login.SftpScheme;
    }

    public static AccountBase FindAccountForAddress(ServerAddress address)
    {
        string scheme = GetSchemeLabel(address);
        return AccountsProvider.Instance.Accounts
            .Where(account => account is IServerAccount serverAccount && string.Equals(serverAccount.Protocol, scheme, StringComparison.OrdinalIgnoreCase))
            .FirstOrDefault(account => account is IServerAccount serverAccount && MatchesServerAddress(serverAccount, serverAccount.Username, address));
    }

    public static async Task<(FileEntryBase ParentFolder, FileEntryBase File)> ResolveEntriesAsync(AccountBase account, ServerAddress address)
    {
        // A null result means the address points at the home or carries no path, so the root
        // folder is returned without touching the connection.
        string relative = StripHomePath(address.Path, (account as IServerAccount)?.HomePath);
        if (relative == null)
        {
            return (ApiProvider.GetApi(account).GetRootFolder(), null);
        }

        try
        {
            // Splits at the last '/'. For "/docs/a.txt", slash is 5, giving file name "a.txt" and
            // parent "/docs". For "/a.txt" or "a.txt", the parent is RootPath.
            int slash = relative.LastIndexOf('/');
            string fileName = relative.Substring(slash + 1);
            FileEntryBase parent = await FileEntryOperations.GetEntryAsync(AccountPath.Create(account, slash > 0 ? relative.Substring(0, slash) : AppConstants.NetworkSchemes.RootPath), true);
            List<FileEntryBase> entries = await ConnectionManagerProvider.GetConnectionManager(account).GetFolderContent(parent);
            // An exact title match is preferred over a case-insensitive one, so entries that
            // differ only in case resolve to the exact spelling.
            FileEntryBase file = entries.FirstOrDefault(entry => entry.Title == fileName) ??
                entries.FirstOrDefault(entry => string.Equals(entry.Title, fileName, StringComparison.OrdinalIgnoreCase));

            if (file == null)
            {
                return (parent, null);
            }

            // A matching directory is returned as the folder itself, with no file selected.
            return file.IsDirectory ? (file, null) : (parent, file);
        }
        catch (Exception e)
        {
            Log.Warning(AppConstants.ServerAddress.FailedHomeResolutionLogTemplate, address.Path, account.Title, e.Message);
            return (ApiProvider.GetApi(account).GetRootFolder(), null);
        }
    }

    /// <summary>
    /// account.Host may hold a whole address, so its parsed host is compared when it parses. Port
    /// and user name only have to match when the address specifies them.
    /// </summary>
    private static bool MatchesServerAddress(IServerAccount account, string username, ServerAddress address)
    {
        if (!string.Equals(ServerAddress.Parse(account.Host)?.Host ?? account.Host, address.Host, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (address.Port.HasValue && address.Port != account.Port)
        {
            return false;
        }

        return address.Username == null || string.Equals(address.Username, username, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns null for an empty path or for the home path itself, which both mean the root. With
    /// home "/home/u/" trimmed to "/home/u", a path starting with "/home/u" plus RootPath loses the
    /// "/home/u" prefix. Paths outside the home are returned unchanged.
    /// </summary>
    private static string StripHomePath(string path, string homePath)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        homePath = homePath?.TrimEnd('/');
        if (string.IsNullOrEmpty(homePath))
        {
            return path;
        }

        if (path == homePath)
        {
            return null;
        }

        return !path.StartsWith(homePath + AppConstants.NetworkSchemes.RootPath, StringComparison.Ordinal)
            ? path
            : path.Substring(homePath.Length);
    }
}
