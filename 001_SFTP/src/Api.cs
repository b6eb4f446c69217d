using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Requests.Notifications.Misc;
using NeatView.ViewModels;
using NeatView.Views;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using SFTP.Logic;
using SFTP.Models;
using SFTP.Settings;
using SFTP.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SFTP;

/// <summary>
///     Represents SFTP API support.
/// </summary>
public partial class Api(AccountBase acc)
    : ApiBase(acc), IDisposable, IPasswordAuthorization {
    /// <summary>
    ///     The SFTP client pool used for SFTP operations.
    /// </summary>
    private SftpClientPool _clientPool;

    /// <summary>
    ///     The settings used by SFTP operations.
    /// </summary>
    private SftpSettings _settings;

    private SftpSettings GetSettings() => _settings ??= SettingsService.GetSettings<SftpSettings>();

    private SftpClientPool GetClientPool() {
        SftpSettings settings = GetSettings();
        // The pool is created once and cached, so the connection limit and settings read at
        // first use stay in effect for this instance.
        return _clientPool ??= new SftpClientPool(settings.MaxConnections, GetAccount(), settings,
            client => client.HostKeyReceived += Client_HostKeyReceived, OnClientConnected);
    }

    /// <summary>
    ///     Supported transfer operations.
    /// </summary>
    public override TransferSupport MoveSupport => TransferSupport.Full;

    private Account GetAccount() => ServiceAccount as Account;

    /// <summary>
    ///     Gets token value indicating whether the API supports the retrieval of files thumbnails.
    /// </summary>
    public override bool ThumbnailsSupport => false;

    /// <summary>
    ///     Gets a value indicating whether the API supports explicit user path resolution.
    /// </summary>
    public override bool SupportsPathResolve => true;

    /// <inheritdoc />
    public void Dispose() {
    }

    /// <summary>
    ///     Create a new directory.
    /// </summary>
    /// <param name="name">New directory name.</param>
    /// <param name="parent">Directory where the new directory has to be created.</param>
    /// <exception cref="UiException">
    ///     Thrown when a directory with specified name already exists, or when other errors occur at
    ///     server side.
    /// </exception>
    public override Task<FileEntryBase> CreateDirectory(string name, FileEntryBase parent) {
        return Task.Run(() => {
            FileEntryBase CreateDirectoryInternal(SftpClient client) {
                string newDirFullName = parent.ID.TrimEnd('/') + "/" + name;
                client.CreateDirectory(newDirFullName);
                return CreateFileEntry(client, newDirFullName);
            }

            return GetClientPool().Execute(CreateDirectoryInternal);
        });
    }

    /// <summary>
    ///     Represents a service method which extracts folder content.
    /// </summary>
    public override Task<List<FileEntryBase>> GetFolderContent(FileEntryBase folder) {
        return Task.Run(() => {
            FileEntry Map(ISftpFile entry) {
                FtpFileObject fileObj = new FtpFileObject();
                fileObj.SetName(entry.Name);
                fileObj.SetIsDirectory(entry.IsDirectory);
                // Trailing slashes are trimmed so entry ids match paths built elsewhere by
                // appending "/" and a name.
                fileObj.SetId(entry.FullName.TrimEnd('/'));
                // Size reading is guarded so one entry whose length cannot be read does not fail
                // the whole listing.
                try {
                    fileObj.SetSize(entry.Length);
                } catch {
                    //ignore
                }

                fileObj.SetLastModification(entry.LastWriteTime);
                return new FileEntry(GetAccount().ID, fileObj) { FullName = ToUserPath(entry.FullName) };
            }

            // The "." and ".." entries returned by the server are skipped so they never appear as
            // folder content.
            List<FileEntryBase> GetFolderContentInternal(SftpClient client) =>
                client
                    .ListDirectory(folder.ID).Where(c => c.Name is not "." and not "..")
                    .Select(Map).Cast<FileEntryBase>().ToList();

            return GetClientPool().Execute(GetFolderContentInternal);
        });
    }

    /// <summary>
    ///     Moves a file into the destination folder.
    /// </summary>
    /// <param name="item">The file to move.</param>
    /// <param name="destinationFolder">The destination folder path.</param>
    /// <param name="name">New name of the file.</param>
    public override Task Move(FileEntryBase item, FileEntryBase destinationFolder, string name) {
        return Task.Run(() => {
            string target = destinationFolder.ID.TrimEnd('/') + '/' + (name ?? item.Name);
            void MoveInternal(SftpClient client) {
                client.RenameFile(item.ID, target);
            }

            GetClientPool().Execute(MoveInternal);
            item.ID = target;
        });
    }

    /// <summary>
    ///     Returns an initial path which is displayed within the file browser.
    /// </summary>
    protected override string GetRootDirectoryId() => GetAccount().HomePath ?? "/";

    /// <summary>
    ///     Removes the file.
    /// </summary>
    /// <param name="item">The file to remove.</param>
    public override Task Remove(FileEntryBase item) {
        return Task.Run(() => {
            void RemoveInternal(SftpClient client) {
                if (item.IsDirectory) {
                    RemoveDirectory(client, item.ID);
                } else {
                    client.DeleteFile(item.ID);
                }
            }

            GetClientPool().Execute(RemoveInternal);
        });
    }

    /// <summary>
    ///     This method removes directory with all it's content ("rm -r").
    /// </summary>
    /// <param name="client">SFTP client.</param>
    /// <param name="withFullName">Directory to remove content from.</param>
    private void RemoveDirectory(SftpClient client, string withFullName) {
        // Depth-first: all children, including nested folders, are deleted before the folder
        // itself.
        IEnumerable<ISftpFile> dirContent = client.ListDirectory(withFullName);
        foreach (ISftpFile item in dirContent) {
            if (item.Name is "." or "..") {
                continue;
            }

            string entryFullName = withFullName + '/' + item.Name;
            if (item.IsDirectory) {
                RemoveDirectory(client, entryFullName);
            } else {
                client.DeleteFile(entryFullName);
            }
        }

        client.DeleteDirectory(withFullName);
    }

    /// <summary>
    ///     Renames a file.
    /// </summary>
    /// <param name="item">The file to rename.</param>
    /// <param name="name">New name.</param>
    /// <returns></returns>
    public override Task Rename(FileEntryBase item, string name) {
        return Task.Run(() => {
            // Drops the file name and its separating slash, for example "/a/b.txt" with name
            // "b.txt" gives "/a".
            string destinationFolder = item.ID.TrimEnd('/').Remove(item.ID.TrimEnd('/').Length - item.Name.Length - 1);
            string target = destinationFolder.TrimEnd('/') + '/' + name;
            void RenameInternal(SftpClient client) {
                client.RenameFile(item.ID, target);
            }

            GetClientPool().Execute(RenameInternal);
            // The id is the path, so the entry follows the file as the other providers' do.
            item.ID = target;
        });
    }

    /// <summary>
    ///     Resolves a full path into an arbitrary user-space file entry.
    /// </summary>
    /// <param name="fullName">Full path to resolve.</param>
    /// <returns>Resolved file entry.</returns>
    public override Task<FileEntryBase> ResolvePath(string fullName) {
        return Task.Run(() => {
            FileEntryBase ResolvePathInternal(SftpClient client) {
                string absoluteName = ResolveAbsolutePath(fullName);
                return CreateFileEntry(client, absoluteName);
            }

            return GetClientPool().Execute(ResolvePathInternal);
        });
    }

    /// <summary>
    ///     Resolves a user-space path into an absolute SFTP path.
    /// </summary>
    private string ResolveAbsolutePath(string fullName) {
        string rootDirectory = GetRootDirectoryId();
        // An empty path or a bare "/" maps to the configured home path rather than the server
        // root.
        if (string.IsNullOrEmpty(fullName) || fullName == "/") {
            return rootDirectory;
        }

        return CommonHelper.PathCombine(rootDirectory, fullName.TrimStart('/'));
    }

    internal FileEntryBase CreateFileEntry(SftpClient client, string entryFullName) {
        SftpFileAttributes attribs = client.GetAttributes(entryFullName);

        int accId = GetAccount().ID;
        // Takes the last path segment ignoring a trailing slash, for example "/a/b/" gives "b".
        string fileName = entryFullName.Substring(entryFullName.TrimEnd('/').LastIndexOf('/') + 1).TrimEnd('/');
        FtpFileObject fileObj = new FtpFileObject();
        fileObj.SetName(fileName);
        fileObj.SetId(entryFullName);
        fileObj.SetIsDirectory(attribs.IsDirectory);
        fileObj.SetSize(attribs.Size);
        fileObj.SetLastModification(attribs.LastWriteTime);
        return new FileEntry(accId, fileObj) { FullName = ToUserPath(entryFullName) };
    }

    /// <summary>
    /// Publishes the negotiated algorithms and versions of the new connection onto the account; any
    /// failure here is swallowed so that a successful connection is never aborted by it.
    /// </summary>
    private void OnClientConnected(SftpClient client) {
        try {
            Account account = GetAccount();
            account.DynamicProps ??= new Dictionary<string, string>();
            account.DynamicProps[LocKeys.CurrentKeyExchangeAlgorithm] =
                client.ConnectionInfo.CurrentKeyExchangeAlgorithm;
            account.DynamicProps[LocKeys.CurrentServerEncryption] =
                client.ConnectionInfo.CurrentServerEncryption;
            account.DynamicProps[LocKeys.CurrentClientEncryption] =
                client.ConnectionInfo.CurrentClientEncryption;
            account.DynamicProps[LocKeys.CurrentClientHmacAlgorithm] =
                client.ConnectionInfo.CurrentClientHmacAlgorithm;
            account.DynamicProps[LocKeys.CurrentHostKeyAlgorithm] =
                client.ConnectionInfo.CurrentHostKeyAlgorithm;
            account.DynamicProps[LocKeys.CurrentServerCompressionAlgorithm] =
                client.ConnectionInfo.CurrentServerCompressionAlgorithm;
            account.DynamicProps[LocKeys.CurrentClientCompressionAlgorithm] =
                client.ConnectionInfo.CurrentClientCompressionAlgorithm;
            account.DynamicProps[LocKeys.ServerVersion] = client.ConnectionInfo.ServerVersion;
            account.DynamicProps[LocKeys.ClientVersion] = client.ConnectionInfo.ClientVersion;
            TriggerService.Push(new AccountDynamicPropsUpdatedNotification(GetAccount()));
        } catch (Exception) {
        }
    }

    /// <summary>
    /// A key is trusted silently only when a line in the trusted keys file has at least three
    /// space-separated fields, its first field equals the host ignoring case, and its last field
    /// equals the fingerprint exactly.
    /// </summary>
    private void Client_HostKeyReceived(object sender, HostKeyEventArgs e) {
        //Let's check if fingerprint is already trusted
        string hostKeyFile = Path.Combine(AppInfoProvider.Instance.DataDir, "trusted_keys.txt");
        // Fingerprint bytes become colon-separated hex pairs, for example bytes 0x1A 0x2B give
        // "1A:2B", matching the form written to the file.
        string fingerPrint = BitConverter.ToString(e.FingerPrint).Replace('-', ':');

        //If key file exists and host and fingerprint match, just trust it.
        if (File.Exists(hostKeyFile)) {
            string host = GetAccount().Host;
            string[] hostKeys = File.ReadAllLines(hostKeyFile);
            foreach (string hostKey in hostKeys) {
                string[] parts = hostKey.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 3 &&
                    string.Equals(parts[0], host, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(parts[parts.Length - 1], fingerPrint, StringComparison.Ordinal)) {
                    e.CanTrust = true;
                    return;
                }
            }
        }

        // Unknown host or changed fingerprint falls through to the user prompt.
        e.CanTrust = ValidateFingerprint(e.HostKeyName, fingerPrint);

        //Append string to the file
        if (e.CanTrust) {
            // Only accepted keys are recorded, as "host keyname fingerprint"; a rejected key is
            // asked about again on the next connection.
            File.AppendAllText(hostKeyFile, GetAccount().Host + " " + e.HostKeyName + " " + fingerPrint + Environment.NewLine);
        }
    }

    private bool ValidateFingerprint(string hostKeyName, string fingerprint) {
        //If unit testing, just trust it
        if (Global.IsUnitTesting) {
            return true;
        }

        return AskToTrust(hostKeyName, fingerprint);
    }

    /// <summary>
    /// The prompt, apart so that the check above runs where no window can be shown (its UI types
    /// are loaded only when the prompt is really shown).
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool AskToTrust(string hostKeyName, string fingerprint) {
        bool result = false;
        // The dialog must run on the UI thread while this handler runs on a worker thread, so the
        // result is captured inside the invoked callback.
        NeatView.Misc.GuiUtils.Invoke(() => {
            FingerprintValidatorDialogViewModel viewModel = new FingerprintValidatorDialogViewModel(hostKeyName, fingerprint);
            Dialog dlg = new Dialog(viewModel);
            dlg.ShowDialog();
            result = viewModel.DialogResult;
        }, true);

        return result;
    }

    /// <inheritdoc />
    public Task TestConnection() => Task.Run(TestConnectionInternal);

    /// <summary>
    /// Derives the effective home path and verifies it can be listed; the client is always
    /// disconnected afterwards, with disconnect errors ignored.
    /// </summary>
    private void TestConnectionInternal() {
        GetClientPool().Execute(client => {
            try {
                string currentDirectory = client.WorkingDirectory;
                if (string.IsNullOrEmpty(currentDirectory)) {
                    currentDirectory = "/";
                }

                if (!string.IsNullOrEmpty(GetAccount().HomePath)) {
                    if (Path.IsPathRooted(GetAccount().HomePath)) {
                        currentDirectory = GetAccount().HomePath;
                    } else {
                        // A relative home path is resolved against the server's working directory,
                        // for example "/home/u" and "data" give "/home/u/data".
                        currentDirectory = currentDirectory.TrimEnd('/') + '/' + GetAccount().HomePath.TrimStart('/');
                    }
                }

                currentDirectory = currentDirectory.Replace('\\', '/');
                // The stored home path is normalized to forward slashes with a single leading
                // slash before the listing check, so it is updated even if the listing then fails.
                GetAccount().HomePath = "/" + currentDirectory.TrimStart('/');
                //Make sure we can list directory contents with specified HomePath
                client.ListDirectory(currentDirectory);
            } finally {
                try {
                    client.Disconnect();
                } catch {
                }
            }
        });
    }
}
