using System;
using DalmeLio.Core.Misc;
using Renci.SshNet;

namespace SFTP;

/// <summary>
/// What the TransferApi and the ConnectionManager use of the Api: its connection pool and the
/// mapping between server paths (entry IDs) and the account's paths (FullName, from the home
/// folder down).
/// </summary>
public partial class Api {
    /// <summary>
    ///     Runs the action on a pooled, connected client (the host key checked as for any call).
    /// </summary>
    internal T Execute<T>(Func<SftpClient, T> func) => GetClientPool().Execute(func);

    /// <summary>
    ///     The account's path of a server path: below the home folder it is relative to it
    ///     ("/home/u/a" with home "/home/u" gives "/a"); elsewhere it stays as it is.
    /// </summary>
    internal string ToUserPath(string serverPath) {
        string root = GetRootDirectoryId().TrimEnd('/');
        string path = serverPath.TrimEnd('/');
        if (root.Length == 0) {
            return path.Length == 0 ? "/" : path;
        }

        if (path == root) {
            return "/";
        }

        return path.StartsWith(root + "/", StringComparison.Ordinal) ? path.Substring(root.Length) : path;
    }

    /// <summary>
    ///     The server path of an account's path ("/" is the home folder).
    /// </summary>
    internal string ToServerPath(string userPath) => ResolveAbsolutePath(userPath);
}
