// Replacement for ComponentPro's FTP client (part of the not-served ComponentPro library): the
// members DalmeLio's FTP provider calls, handing on to FluentFTP.
using System;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using ComponentPro.IO;
using ComponentPro.Security;
using ComponentPro.Security.Certificates;
using FluentFTP;

namespace ComponentPro.Net
{
    /// <summary>
    /// How the connection is secured: plain FTP, TLS asked for after connecting (AUTH TLS), TLS
    /// from the start, TLS when the server offers it, or SSH (the Sftp client).
    /// </summary>
    public enum SecurityMode
    {
        None,
        Explicit,
        Implicit,
        Auto,
        Ssh
    }

    public enum FtpTransferMode
    {
        Passive,
        Active
    }

    /// <summary>
    /// A failed FTP command or connection; the message is the server's (or the network's).
    /// </summary>
    public class FtpException : Exception
    {
        public FtpException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The server's reply code, or 0 when the failure was not a reply.
        /// </summary>
        public int Status { get; set; }
    }

    /// <summary>
    /// FTP and FTPS client. Connect keeps the address and security mode; Authenticate opens the
    /// connection and logs in (FluentFTP logs in as part of connecting).
    /// </summary>
    public class Ftp : ComponentPro.IO.FileSystem
    {
        private readonly object _sync = new object();
        private FtpClient _client;
        private string _host;
        private int _port;
        private SecurityMode _securityMode;
        private X509Certificate2 _clientCertificate;

        public event EventHandler<CertificateReceivedEventArgs> CertificateReceived;

        public event EventHandler<CertificateRequiredEventArgs> CertificateRequired;

        public bool Passive { get; set; } = true;

        /// <summary>
        /// Seconds between NOOPs on an idle connection; 0 sends none.
        /// </summary>
        public int KeepAliveInterval { get; set; }

        /// <summary>
        /// No code in this stub reads this property, so setting it has no effect. In ComponentPro's
        /// Ftp it keeps the control connection alive while a transfer runs.
        /// </summary>
        public bool KeepAliveDuringTransfer { get; set; }

        public FtpTransferMode TransferMode { get; set; } = FtpTransferMode.Passive;

        private FtpDataType DataType => TransferType == FileTransferType.Ascii ? FtpDataType.ASCII : FtpDataType.Binary;

        public override void Connect(string host, int port)
        {
            Connect(host, port, SecurityMode.None);
        }

        public override void Connect(string host, int port, SecurityMode securityMode)
        {
            if (securityMode == SecurityMode.Ssh)
                throw new ArgumentException("SSH is served by Sftp, not by Ftp.", nameof(securityMode));
            // Nothing reaches the network here, unlike ComponentPro's Ftp, whose Connect opens the
            // connection. So an unreachable host, a refused port or a failed TLS handshake only
            // shows up in Authenticate, as an FtpException.
            Disconnect();
            _host = host;
            _port = port;
            _securityMode = securityMode;
        }

        public override void Authenticate(string userName, string password)
        {
            if (_host == null)
                throw new InvalidOperationException("Connect must be called before Authenticate.");

            // Under the same lock as the calls, so no transfer runs while the client is replaced.
            lock (_sync)
            {
                try
                {
                    Open(userName, password);
                }
                catch (Exception ex) when (IsCertificateDemand(ex) && _clientCertificate == null && CertificateRequired != null)
                {
                    // The server turned the connection down for want of a client certificate: ask for
                    // one and try once more with it.
                    var args = new CertificateRequiredEventArgs();
                    CertificateRequired(this, args);
                    if (args.Certificate == null)
                        throw Wrap(ex);
                    _clientCertificate = args.Certificate;
                    try
                    {
                        Open(userName, password);
                    }
                    catch (Exception retry)
                    {
                        throw Wrap(retry);
                    }
                }
                catch (Exception ex) when (!(ex is ComponentPro.Net.FtpException))
                {
                    throw Wrap(ex);
                }
            }
        }

        private void Open(string userName, string password)
        {
            DisposeClient();
            var client = new FtpClient(_host, userName ?? "anonymous", password ?? string.Empty, _port);
            client.Encoding = Encoding;
            client.Config.ConnectTimeout = Timeout;
            client.Config.ReadTimeout = Timeout;
            client.Config.DataConnectionConnectTimeout = Timeout;
            client.Config.DataConnectionReadTimeout = Timeout;
            client.Config.NoopInterval = KeepAliveInterval > 0 ? KeepAliveInterval * 1000 : 0;
            client.Config.DataConnectionType = Passive || TransferMode == FtpTransferMode.Passive
                ? FtpDataConnectionType.AutoPassive
                : FtpDataConnectionType.AutoActive;
            client.Config.EncryptionMode = _securityMode switch
            {
                SecurityMode.Explicit => FtpEncryptionMode.Explicit,
                SecurityMode.Implicit => FtpEncryptionMode.Implicit,
                SecurityMode.Auto => FtpEncryptionMode.Auto,
                _ => FtpEncryptionMode.None
            };
            if (_clientCertificate != null)
                client.Config.ClientCertificates.Add(_clientCertificate);
            client.ValidateCertificate += OnValidateCertificate;
            _client = client;
            client.Connect();
        }

        /// <summary>
        /// A certificate that verifies is taken; one with faults goes to CertificateReceived, and
        /// without a handler it is refused.
        /// </summary>
        private void OnValidateCertificate(FluentFTP.Client.BaseClient.BaseFtpClient control, FtpSslValidationEventArgs e)
        {
            if (e.PolicyErrors == SslPolicyErrors.None)
            {
                e.Accept = true;
                return;
            }

            var handler = CertificateReceived;
            if (handler == null)
            {
                e.Accept = false;
                return;
            }

            var certificate = e.Certificate as X509Certificate2 ?? new X509Certificate2(e.Certificate);
            var status = ToStatus(e.PolicyErrors, e.Chain, out var errorCode);
            var args = new CertificateReceivedEventArgs(certificate, status, errorCode);
            handler(this, args);
            e.Accept = args.Accept;

            if (args.Accept && args.AddToTrustedRoot)
            {
                try
                {
                    using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                    {
                        store.Open(OpenFlags.ReadWrite);
                        store.Add(certificate);
                    }
                }
                catch (Exception)
                {
                    // The store may refuse (no rights, no store on this system); the certificate is
                    // still accepted for this connection.
                }
            }
        }

        private static CertificateVerificationStatus ToStatus(SslPolicyErrors errors, X509Chain chain, out int errorCode)
        {
            var status = CertificateVerificationStatus.None;
            errorCode = 0;
            if ((errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
                status |= CertificateVerificationStatus.CNCheckFailed;
            if ((errors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
                status |= CertificateVerificationStatus.Other;
            if ((errors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                var flags = chain?.ChainStatus.Aggregate(X509ChainStatusFlags.NoError, (all, s) => all | s.Status) ?? X509ChainStatusFlags.NoError;
                if ((flags & (X509ChainStatusFlags.UntrustedRoot | X509ChainStatusFlags.PartialChain)) != 0)
                    status |= CertificateVerificationStatus.CACertNotTrustedByTrustStore;
                if ((flags & (X509ChainStatusFlags.NotTimeValid | X509ChainStatusFlags.NotTimeNested)) != 0)
                    status |= CertificateVerificationStatus.DateInvalid;
                if ((flags & (X509ChainStatusFlags.RevocationStatusUnknown | X509ChainStatusFlags.OfflineRevocation)) != 0)
                    status |= CertificateVerificationStatus.CRLNotAvailable;
                if ((flags & (X509ChainStatusFlags.HasNotSupportedNameConstraint | X509ChainStatusFlags.HasNotPermittedNameConstraint |
                              X509ChainStatusFlags.HasExcludedNameConstraint | X509ChainStatusFlags.InvalidNameConstraints)) != 0)
                    status |= CertificateVerificationStatus.InvalidNameConstraints;
                if ((flags & X509ChainStatusFlags.NotValidForUsage) != 0)
                    status |= CertificateVerificationStatus.KeyUsageIncorrect;
                const X509ChainStatusFlags known = X509ChainStatusFlags.UntrustedRoot | X509ChainStatusFlags.PartialChain |
                                                   X509ChainStatusFlags.NotTimeValid | X509ChainStatusFlags.NotTimeNested |
                                                   X509ChainStatusFlags.RevocationStatusUnknown | X509ChainStatusFlags.OfflineRevocation |
                                                   X509ChainStatusFlags.HasNotSupportedNameConstraint | X509ChainStatusFlags.HasNotPermittedNameConstraint |
                                                   X509ChainStatusFlags.HasExcludedNameConstraint | X509ChainStatusFlags.InvalidNameConstraints |
                                                   X509ChainStatusFlags.NotValidForUsage;
                var other = flags & ~known;
                if (other != X509ChainStatusFlags.NoError || status == CertificateVerificationStatus.None)
                {
                    status |= CertificateVerificationStatus.Other;
                    errorCode = (int)other;
                }
            }
            return status;
        }

        private static bool IsCertificateDemand(Exception ex)
        {
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (e.Message != null && e.Message.IndexOf("certificate", StringComparison.OrdinalIgnoreCase) >= 0 &&
                    (e is AuthenticationException || e is FluentFTP.Exceptions.FtpCommandException || e is IOException))
                    return true;
            }
            return false;
        }

        public override void Disconnect()
        {
            lock (_sync)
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
        }

        private void DisposeClient()
        {
            var client = _client;
            _client = null;
            if (client == null)
                return;
            client.ValidateCertificate -= OnValidateCertificate;
            try
            {
                client.Dispose();
            }
            catch (Exception)
            {
            }
        }

        private FtpClient Client
        {
            get
            {
                if (_client == null || !_client.IsConnected)
                    throw new InvalidOperationException("The FTP connection is not open.");
                return _client;
            }
        }

        public override string GetCurrentDirectory()
        {
            return Run(() => Client.GetWorkingDirectory());
        }

        public override FileInfoCollection ListDirectory(string path)
        {
            return Run(() =>
            {
                var result = new FileInfoCollection();
                foreach (var item in Client.GetListing(path))
                {
                    if (item.Name == "." || item.Name == "..")
                        continue;
                    result.Add(ToInfo(item));
                }
                return result;
            });
        }

        public override IFileInfo GetItemInfo(string path)
        {
            return Run(() =>
            {
                // The parent's listing tells files and folders apart on every server, also on those
                // without MLST.
                var name = NameOf(path);
                if (path.TrimEnd('/').Length == 0)
                    return new RemoteFileInfo { Name = "/", FullName = "/", IsDirectory = true };
                var item = Client.GetListing(ParentOf(path)).FirstOrDefault(i => i.Name == name);
                return item == null ? null : ToInfo(item);
            });
        }

        private static IFileInfo ToInfo(FtpListItem item)
        {
            var modified = item.Modified == DateTime.MinValue ? item.Created : item.Modified;
            return new RemoteFileInfo
            {
                Name = item.Name,
                FullName = item.FullName,
                Length = item.Type == FtpObjectType.Directory ? 0 : Math.Max(0, item.Size),
                LastWriteTime = modified,
                LastAccessTime = item.Created == DateTime.MinValue ? modified : item.Created,
                IsDirectory = item.Type == FtpObjectType.Directory,
                IsFile = item.Type == FtpObjectType.File,
                IsSymlink = item.Type == FtpObjectType.Link
            };
        }

        public override void CreateDirectory(string path, bool createParents)
        {
            Run(() =>
            {
                if (!Client.CreateDirectory(path, createParents) && !Client.DirectoryExists(path))
                    throw new ComponentPro.Net.FtpException("Unable to create " + path);
                return true;
            });
        }

        public override void DeleteDirectory(string path, bool recursive)
        {
            Run(() =>
            {
                if (recursive)
                    Client.DeleteDirectory(path);
                else
                {
                    var reply = Client.Execute("RMD " + path);
                    if (!reply.Success)
                        throw new ComponentPro.Net.FtpException(reply.ErrorMessage ?? reply.Message) { Status = int.TryParse(reply.Code, out var code) ? code : 0 };
                }
                return true;
            });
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
                Client.Rename(path, newPath);
                return true;
            });
        }

        public override long UploadFile(Stream source, string remotePath, long remoteOffset, long length)
        {
            return Run(() =>
            {
                Stream target;
                if (remoteOffset > 0)
                {
                    // FTP writes at an offset by appending: the remote file must hold exactly the
                    // bytes before it.
                    var size = Client.GetFileSize(remotePath, -1);
                    if (size != remoteOffset)
                        throw new ComponentPro.Net.FtpException($"{remotePath} holds {size} bytes, not the {remoteOffset} to continue from.");
                    target = Client.OpenAppend(remotePath, DataType, false);
                }
                else
                {
                    target = Client.OpenWrite(remotePath, DataType, false);
                }

                using (target)
                {
                    return Copy(source, target, length, MaxUploadSpeed);
                }
            });
        }

        public override long DownloadFile(string remotePath, Stream destination, long remoteOffset, long length)
        {
            return Run(() =>
            {
                using (var source = Client.OpenRead(remotePath, DataType, remoteOffset, -1L))
                {
                    return Copy(source, destination, length, MaxDownloadSpeed);
                }
            });
        }

        public override void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// One call at a time: the control connection carries one command (and one transfer) at
        /// once, and the provider's parallel transfers share a client.
        /// </summary>
        private T Run<T>(Func<T> action)
        {
            lock (_sync)
            {
                try
                {
                    return action();
                }
                catch (Exception ex) when (!(ex is ComponentPro.Net.FtpException) && !(ex is InvalidOperationException) && !(ex is OperationCanceledException))
                {
                    throw Wrap(ex);
                }
            }
        }

        /// <summary>
        /// FluentFTP's and the network's failures as this library's FtpException, with the
        /// server's reply as message where there is one.
        /// </summary>
        private static Exception Wrap(Exception ex)
        {
            if (ex is ComponentPro.Net.FtpException)
                return ex;
            var inner = ex is AggregateException aggregate && aggregate.InnerException != null ? aggregate.InnerException : ex;
            var result = new ComponentPro.Net.FtpException(inner.Message, inner);
            if (inner is FluentFTP.Exceptions.FtpCommandException command && int.TryParse(command.CompletionCode, out var code))
                result.Status = code;
            return result;
        }
    }
}
