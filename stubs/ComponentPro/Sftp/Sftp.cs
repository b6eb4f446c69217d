// Replacement for ComponentPro's SFTP client (part of the not-served ComponentPro library): the
// members DalmeLio's FTP provider calls when an account is set to SSH, handing on to SSH.NET.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ComponentPro.IO;
using ComponentPro.SecureShell;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using SshException = ComponentPro.SecureShell.SshException;

namespace ComponentPro.SecureShell
{
    /// <summary>
    /// The SSH connection or log-on failed.
    /// </summary>
    public class SshException : Exception
    {
        public SshException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The server's host key, for the handler to accept or refuse.
    /// </summary>
    public class HostKeyVerifyingEventArgs : EventArgs
    {
        public HostKeyVerifyingEventArgs(string hostKeyAlgorithm, byte[] hostKey, byte[] fingerprint)
        {
            HostKeyAlgorithm = hostKeyAlgorithm;
            HostKey = hostKey;
            Fingerprint = fingerprint;
        }

        public string HostKeyAlgorithm { get; }

        public byte[] HostKey { get; }

        /// <summary>
        /// MD5 of the host key.
        /// </summary>
        public byte[] Fingerprint { get; }

        public bool Accept { get; set; }
    }
}

namespace ComponentPro.Net
{
    public enum SftpErrorCode
    {
        Ok = 0,
        Eof = 1,
        NoSuchFile = 2,
        PermissionDeny = 3,
        Failure = 4,
        BadMessage = 5,
        NoConnection = 6,
        ConnectionLost = 7,
        OpUnsupported = 8
    }

    /// <summary>
    /// The SFTP server refused an operation; Code says why.
    /// </summary>
    public class SftpException : Exception
    {
        public SftpException(string message, SftpErrorCode code, Exception innerException = null)
            : base(message, innerException)
        {
            Code = code;
        }

        public SftpErrorCode Code { get; }
    }

    /// <summary>
    /// A failed SCP copy.
    /// </summary>
    public class ScpException : Exception
    {
        public ScpException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// SFTP client. Connect keeps the address; Authenticate opens the connection with the user and
    /// password (SSH.NET authenticates while connecting).
    /// </summary>
    public class Sftp : ComponentPro.IO.FileSystem
    {
        private SftpClient _client;
        private string _host;
        private int _port;

        public event EventHandler<HostKeyVerifyingEventArgs> HostKeyVerifying;

        /// <summary>
        /// Unlike ComponentPro's Sftp, whose Connect opens the connection and checks the host key,
        /// this one only keeps the address, so network and host key failures surface in
        /// Authenticate.
        /// </summary>
        public override void Connect(string host, int port)
        {
            Disconnect();
            _host = host;
            _port = port;
        }

        public override void Connect(string host, int port, SecurityMode securityMode)
        {
            Connect(host, port);
        }

        public override void Authenticate(string userName, string password)
        {
            if (_host == null)
                throw new InvalidOperationException("Connect must be called before Authenticate.");

            DisposeClient();
            var info = new ConnectionInfo(_host, _port, userName ?? string.Empty,
                new PasswordAuthenticationMethod(userName ?? string.Empty, password ?? string.Empty))
            {
                Timeout = TimeSpan.FromMilliseconds(Timeout > 0 ? Timeout : 30000),
                Encoding = Encoding
            };
            var client = new SftpClient(info);
            client.OperationTimeout = TimeSpan.FromMilliseconds(Timeout > 0 ? Timeout : 30000);
            client.HostKeyReceived += OnHostKeyReceived;
            _client = client;
            try
            {
                client.Connect();
            }
            catch (SshAuthenticationException ex)
            {
                DisposeClient();
                throw new SshException("Can't authenticate with any of the selected authentication methods. " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                DisposeClient();
                throw Wrap(ex);
            }
        }

        /// <summary>
        /// Without a handler every host key is taken, as the library did.
        /// </summary>
        private void OnHostKeyReceived(object sender, HostKeyEventArgs e)
        {
            var handler = HostKeyVerifying;
            if (handler == null)
            {
                e.CanTrust = true;
                return;
            }
            var args = new HostKeyVerifyingEventArgs(e.HostKeyName, e.HostKey, e.FingerPrint);
            handler(this, args);
            e.CanTrust = args.Accept;
        }

        public override void Disconnect()
        {
            if (_client == null)
                return;
            try
            {
                if (_client.IsConnected)
                    _client.Disconnect();
            }
            catch (Exception)
            {
            }
            finally
            {
                DisposeClient();
            }
        }

        private void DisposeClient()
        {
            var client = _client;
            _client = null;
            if (client == null)
                return;
            client.HostKeyReceived -= OnHostKeyReceived;
            try
            {
                client.Dispose();
            }
            catch (Exception)
            {
            }
        }

        private SftpClient Client
        {
            get
            {
                if (_client == null || !_client.IsConnected)
                    throw new InvalidOperationException("The SFTP connection is not open.");
                return _client;
            }
        }

        public override string GetCurrentDirectory()
        {
            return Run(() => Client.WorkingDirectory);
        }

        public override FileInfoCollection ListDirectory(string path)
        {
            return Run(() =>
            {
                var result = new FileInfoCollection();
                result.AddRange(Client.ListDirectory(path).Where(f => f.Name != "." && f.Name != "..").Select(ToInfo));
                return result;
            });
        }

        public override IFileInfo GetItemInfo(string path)
        {
            return Run(() => Client.Exists(path) ? ToInfo(Client.Get(path)) : null);
        }

        private static IFileInfo ToInfo(ISftpFile file)
        {
            return new RemoteFileInfo
            {
                Name = file.Name,
                FullName = file.FullName,
                Length = file.IsDirectory ? 0 : file.Length,
                LastWriteTime = file.LastWriteTime,
                LastAccessTime = file.LastAccessTime,
                IsDirectory = file.IsDirectory,
                IsFile = file.IsRegularFile,
                IsSymlink = file.IsSymbolicLink
            };
        }

        public override void CreateDirectory(string path, bool createParents)
        {
            Run(() =>
            {
                if (!createParents)
                {
                    Client.CreateDirectory(path);
                    return true;
                }
                // Each missing folder on the way is made, from the top down.
                var current = path.StartsWith("/") ? "" : ".";
                foreach (var part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    current = current + "/" + part;
                    if (!Client.Exists(current))
                        Client.CreateDirectory(current);
                }
                return true;
            });
        }

        public override void DeleteDirectory(string path, bool recursive)
        {
            Run(() =>
            {
                if (recursive)
                    DeleteTree(path);
                else
                    Client.DeleteDirectory(path);
                return true;
            });
        }

        private void DeleteTree(string path)
        {
            foreach (var item in Client.ListDirectory(path))
            {
                if (item.Name == "." || item.Name == "..")
                    continue;
                if (item.IsDirectory)
                    DeleteTree(item.FullName);
                else
                    Client.DeleteFile(item.FullName);
            }
            Client.DeleteDirectory(path);
        }

        public override void DeleteFile(string path)
        {
            Run(() =>
            {
                Client.DeleteFile(path);
                return true;
            });
        }

        public override void Rename(string path, string newPath)
        {
            Run(() =>
            {
                Client.RenameFile(path, newPath);
                return true;
            });
        }

        /// <summary>
        /// Renames or moves the named items of <paramref name="directory"/>: into
        /// <paramref name="destination"/> when that is an existing folder, else to that path
        /// (then for one item only).
        /// </summary>
        public void RenameFile(string directory, string[] names, string destination)
        {
            Run(() =>
            {
                var intoFolder = Client.Exists(destination) && Client.Get(destination).IsDirectory;
                if (!intoFolder && names.Length != 1)
                    throw new SftpException(destination + " is no folder to move several items into.", SftpErrorCode.Failure);
                foreach (var name in names)
                {
                    var source = Combine(directory, name);
                    var target = intoFolder ? Combine(destination, name) : destination;
                    Client.RenameFile(source, target);
                }
                return true;
            });
        }

        public override long UploadFile(Stream source, string remotePath, long remoteOffset, long length)
        {
            return Run(() =>
            {
                var mode = remoteOffset > 0 ? FileMode.OpenOrCreate : FileMode.Create;
                using (var target = Client.Open(remotePath, mode, FileAccess.Write))
                {
                    if (remoteOffset > 0)
                        target.Seek(remoteOffset, SeekOrigin.Begin);
                    return Copy(source, target, length, MaxUploadSpeed);
                }
            });
        }

        public override long DownloadFile(string remotePath, Stream destination, long remoteOffset, long length)
        {
            return Run(() =>
            {
                using (var source = Client.OpenRead(remotePath))
                {
                    if (remoteOffset > 0)
                        source.Seek(remoteOffset, SeekOrigin.Begin);
                    return Copy(source, destination, length, MaxDownloadSpeed);
                }
            });
        }

        public override void Dispose()
        {
            Disconnect();
        }

        private T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception ex) when (!(ex is SftpException) && !(ex is SshException) && !(ex is InvalidOperationException) && !(ex is OperationCanceledException))
            {
                throw Wrap(ex);
            }
        }

        private static Exception Wrap(Exception ex)
        {
            switch (ex)
            {
                case SftpPermissionDeniedException _:
                    return new SftpException(ex.Message, SftpErrorCode.PermissionDeny, ex);
                case SftpPathNotFoundException _:
                    return new SftpException(ex.Message, SftpErrorCode.NoSuchFile, ex);
                case Renci.SshNet.Common.SftpException _:
                    return new SftpException(ex.Message, SftpErrorCode.Failure, ex);
                case SshConnectionException _:
                    return new SftpException(ex.Message, SftpErrorCode.ConnectionLost, ex);
                case Renci.SshNet.Common.SshException _:
                    return new SshException(ex.Message, ex);
                default:
                    return new SshException(ex.Message, ex);
            }
        }
    }
}
