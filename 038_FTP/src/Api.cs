/*
 * Runs folder and file operations for one account against a single remote client: FTP, or SFTP
 * when the account's SecurityMode is Ssh. Every operation gets the client through GetClient. On
 * first use that builds and logs in the client; later it re-checks the connection when more than
 * ten seconds have passed. Operations run on the thread pool and pass their remote call through
 * Process, which turns an SFTP permission error into a UiException. FTP server certificates are
 * trusted by a thumbprint file kept in the Cert folder, or else by asking the user.
 */
using System;
using System.Collections.Generic;
using ComponentPro.IO;
using ComponentPro.Net;
using ComponentPro.Security;
using ComponentPro.Security.Certificates;
using ComponentPro.SecureShell;
using FTP.Logic;
using FTP.Models;
using FTP.Windows;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using NeatView.Misc;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Exception = System.Exception;
using FileSystem = ComponentPro.IO.FileSystem;
using Regex = System.Text.RegularExpressions.Regex;

namespace FTP
{
    public partial class Api : ApiBase, IDisposable, IPasswordAuthorization
    {
        /// <summary>
        /// Shared by every operation and created only by Login; null until the first call to
        /// GetClient.
        /// </summary>
        private IRemoteFileSystem _ftpClient;
        /// <summary>
        /// Time of the last client use, read by EnsureConnected to decide whether a probe is
        /// needed.
        /// </summary>
        private DateTime _lastRequest;
        /// <summary>
        /// Source of the FTP keep-alive interval applied in CreateFileSystem.
        /// </summary>
        private readonly FtpSettingInfo _ftpSetting;

        public Api(AccountBase acc)
            : base(acc)
        {
            _ftpSetting = new FtpSettingInfo();
        }

        public override TransferSupport MoveSupport => TransferSupport.SameProvider;

        #region Private Methods

        private Account GetAccount()
        {
            return ServiceAccount as Account;
        }

        /// <summary>
        /// The first call creates and logs in the client. Later calls may reconnect the same client
        /// in place, so callers should not hold on to a failing one.
        /// </summary>
        private IRemoteFileSystem GetClient()
        {
            if (_ftpClient == null)
                Login();
            else
                EnsureConnected(_ftpClient, ref _lastRequest);
            return _ftpClient;
        }

        private FtpSettingInfo GetFtpSetting()
        {
            return _ftpSetting;
        }

        /// <summary>
        /// Returns the folder holding one file per accepted server certificate, named by
        /// thumbprint, and creates the folder on first use.
        /// </summary>
        private string GetCertificateData()
        {
            var dir = Path.Combine(AppInfoProvider.Instance.DataDir, "Cert");
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            return dir;
        }

        #endregion

        /// <summary>
        /// Does nothing when no client was ever created.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)_ftpClient)?.Dispose();
        }

        /// <summary>
        /// Runs on a worker thread. After the remote create, the new folder is looked up again, so
        /// the returned entry reflects what the server reports.
        /// </summary>
        public override Task<FileEntryBase> CreateDirectory(string name, FileEntryBase parent)
        {
            return Task.Run<FileEntryBase>(() =>
            {
                var fullPath = CommonHelper.PathCombine(parent.ID, name);

                Process(() => GetClient().CreateDirectory(fullPath, true));

                var folder = GetDirectory(fullPath);
                if (folder == null)
                    throw new UiException(Exceptions.CannotCreateFolder);

                return new FileEntry(GetAccount().ID, folder);
            });
        }

        /// <summary>
        /// Returns a fixed quota without contacting the server.
        /// </summary>
        public override Task<StorageQuota> GetQuota(FileEntryBase folder)
        {
            return Task.FromResult(new StorageQuota(true));
        }

        /// <summary>
        /// Adds a synthetic folder leading toward HomePath when an ancestor's listing comes back
        /// empty. For example, with item "/" and HomePath "/home/user", the text left after the
        /// prefix is "home/user", and only the first segment "home" is added as a directory. Any
        /// failure leaves entries unchanged, because the Add call comes last.
        /// </summary>
        private void AddHomeFolder(FileEntryBase item, ICollection<FtpFileObject> entries)
        {
            try
            {
                if (entries.Any())
                    return;

                // HomePath must lie under this item. Otherwise there is nothing to point toward.
                if (!GetAccount().HomePath.StartsWith(item.FullName))
                    return;

                var homePath = GetAccount().HomePath.Remove(0, item.FullName.Length);
                homePath = homePath.Trim('/');
                if (string.IsNullOrEmpty(homePath))
                    return;

                if (homePath.Contains('/'))
                    homePath = homePath.Substring(0, homePath.IndexOf('/'));

                var home = new FtpFileObject();
                home.SetName(homePath);
                home.SetId(CommonHelper.PathCombine(item.FullName, homePath));
                home.SetIsDirectory(true);
                entries.Add(home);
            }
            catch (Exception)
            {
            }
        }

        public override Task Move(FileEntryBase item, FileEntryBase destinationFolder, string name)
        {
            return Task.Run(() =>
            {
                // Both FTP and SFTP move an item by renaming it into the destination folder.
                var path = CommonHelper.PathCombine(destinationFolder.ID, name ?? item.Name);
                Process(() => GetClient().Rename(item.ID, path));

                // The ID is updated only after the rename succeeds, so a failed move leaves the
                // entry as it was.
                item.ID = path;
            });
        }

        public override Task Remove(FileEntryBase item)
        {
            return Task.Run(() =>
            {
                if (item.IsDirectory)
                    Process(() => GetClient().DeleteDirectory(item.ID, true));
                else
                    Process(() => GetClient().DeleteFile(item.ID));
            });
        }

        /// <summary>
        /// The new path keeps the item's current parent folder and swaps only the final name.
        /// </summary>
        public override Task Rename(FileEntryBase item, string name)
        {
            return Task.Run(() =>
            {
                var path = CommonHelper.PathCombine(CommonHelper.GetParent(item.ID), name);

                Process(() => GetClient().Rename(item.ID, path));

                item.ID = path;
            });
        }

        /// <summary>
        /// Only an SFTP permission error is translated. Every other exception, including FTP
        /// errors, propagates unchanged.
        /// </summary>
        private void Process(Action handler)
        {
            try
            {
                handler.Invoke();
            }
            catch (SftpException e)
            {
                if (e.Code == SftpErrorCode.PermissionDeny)
                    throw new UiException(Exceptions.PermissionDenied);
                throw;
            }
        }

        private T Process<T>(Func<T> handler)
        {
            try
            {
                return handler.Invoke();
            }
            catch (SftpException e)
            {
                if (e.Code == SftpErrorCode.PermissionDeny)
                    throw new UiException(Exceptions.PermissionDenied);
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        public void HandleRequestError(Exception exception)
        {
        }

        /// <summary>
        /// Makes up to four attempts. Failures wait 500, 2000 and then 4500 ms (retry squared times
        /// 500) before the next try, and the fourth failure is rethrown. Messages about failed
        /// authentication, denied rights or a missing path are rethrown at once, since retrying
        /// would not change them.
        /// </summary>
        internal void ConnectWithRetry(IRemoteFileSystem client)
        {
            var retry = 1;
            var keepRetry = true;
            while (keepRetry)
            {
                try
                {
                    // Only the FTP client takes the security mode, which decides how TLS is
                    // negotiated; SFTP always runs over SSH.
                    if (client is Ftp)
                        client.Connect(GetAccount().Host, GetAccount().Port, GetAccount().SecurityMode);
                    else
                        client.Connect(GetAccount().Host, GetAccount().Port);

                    client.Authenticate(GetAccount().Username, GetAccount().Password);

                    // An empty HomePath is filled with the server's starting directory. This
                    // changes the account object, and AddHomeFolder reads the result.
                    if (string.IsNullOrEmpty(GetAccount().HomePath))
                        GetAccount().HomePath = client.GetCurrentDirectory();

                    keepRetry = false;
                }
                catch (Exception e)
                {
                    if (e.Message.Contains("Can't authenticate with any of the selected authentication methods"))
                        throw;

                    if (!string.IsNullOrEmpty(e.Message) && e.Message.Contains("is denied by your user rights"))
                        throw;

                    if (!string.IsNullOrEmpty(e.Message) && e.Message.Contains("No such file or directory"))
                        throw;

                    if (retry == 4)
                        throw;

                    Thread.Sleep((int)(Math.Pow(retry, 2) * 500));
                    // Disconnecting before the next loop lets Connect start from a closed client.
                    client.Disconnect();
                }
                finally
                {
                    // Runs on success too. The loop has already been told to stop, so the count no
                    // longer matters then.
                    retry++;
                }
            }
        }

        /// <summary>
        /// Ssh mode builds an Sftp client with a host-key handler. Every other mode builds an Ftp
        /// client wired to the certificate events. Both get the same timeout, speed,
        /// binary-transfer and encoding settings.
        /// </summary>
        internal IRemoteFileSystem CreateFileSystem()
        {
            IRemoteFileSystem client;
            if (GetAccount().SecurityMode != SecurityMode.Ssh)
            {
                var ftp = new Ftp();
                ftp.CertificateRequired += OnCertificateRequired;
                ftp.CertificateReceived += OnCertificateReceived;
                client = ftp;
            }
            else
            {
                var sftp = new Sftp();
                sftp.HostKeyVerifying += OnHostKeyVerifying;
                client = sftp;
            }

            client.Timeout = 30 * 1000; //30 seconds
            client.MaxDownloadSpeed = 0; //unlimited
            client.MaxUploadSpeed = 0; //unlimited
            client.TransferType = FileTransferType.Binary;
            client.Encoding = Encoding.Default;

            if (client is Ftp fftp)
            {
                // Passive mode has the client open the data connections, so transfers do not
                // depend on the server connecting back.
                fftp.Passive = true;
                fftp.KeepAliveInterval = GetFtpSetting().KeepAlive;
                fftp.KeepAliveDuringTransfer = true; //Don't want to break the transfer in the middle.
                fftp.TransferMode = FtpTransferMode.Passive;
            }

            return client;
        }

        /// <summary>
        /// After more than ten seconds without a request, lists "/" as a cheap liveness probe. A
        /// connection or protocol exception from the probe leads to a disconnect and a full
        /// reconnect through ConnectWithRetry. Any other exception propagates. The timestamp is
        /// refreshed on every call, so the gap is measured from the last use.
        /// </summary>
        internal void EnsureConnected(IRemoteFileSystem client, ref DateTime lastRequest)
        {
            if ((DateTime.Now - lastRequest).TotalSeconds > 10)
            {
                try
                {
                    client.ListDirectory("/"); //dummy
                }
                catch (Exception e)
                {
                    if (e is FtpException || e is SftpException || e is ScpException || e is InvalidOperationException || e is SshException)
                    {
                        client.Disconnect();
                        ConnectWithRetry(client);
                    }
                    else
                        throw;
                }
            }

            lastRequest = DateTime.Now;
        }

        /// <summary>
        /// Copies a remote entry's name, path, size and times into an FtpFileObject. Leading
        /// slashes are trimmed from the name.
        /// </summary>
        private FtpFileObject GetDirectory(IFileInfo file)
        {
            var folder = new FtpFileObject();
            folder.SetName(file.Name.TrimStart('/'));
            folder.SetId(file.FullName);
            folder.SetSize(file.Length);
            folder.SetLastModification(file.LastWriteTime);
            folder.SetCreationTime(file.LastAccessTime);
            folder.SetIsHidden(file.IsFile);
            folder.SetIsAccessible(file.IsSymlink);
            folder.SetIsDirectory(file.IsDirectory);

            return folder;
        }

        /// <summary>
        /// Only the thumbprint file's existence is checked. Its saved certificate bytes are never
        /// compared.
        /// </summary>
        private void OnCertificateReceived(object sender, CertificateReceivedEventArgs e)
        {
            //if the thumbprint exists, consider it's verified.
            if (File.Exists(GetCertificateData() + "/" + e.ServerCertificate.Thumbprint))
            {
                e.Accept = true;
                return;
            }

            var status = e.Status;

            // Walks every status value and collects a text line for each bit set in the reported
            // status. A status with both DateInvalid and CNCheckFailed, for example, gives two
            // lines, and show becomes true.
            var statusList = (CertificateVerificationStatus[])Enum.GetValues(typeof(CertificateVerificationStatus));
            var builder = new StringBuilder();
            var show = false;
            for (var i = 0; i < statusList.Length; i++)
            {
                if ((status & statusList[i]) != 0)
                {
                    // Clears the bit just handled from the working copy.
                    status ^= statusList[i];
                    builder.AppendFormat("{0}\r\n", CertificateStatusText(statusList[i], e.ErrorCode, ref show));
                }
            }

            AskToAccept(e, builder.ToString(), show);

            //save the thumbprint to file, and the program considers it as a trusted certificate.
            if (e.Accept)
            {
                // Writing the raw certificate makes the thumbprint trusted on later connections,
                // which then skip the prompt.
                var file = new FileStream(GetCertificateData() + "/" + e.ServerCertificate.Thumbprint, FileMode.Create);
                var data = e.ServerCertificate.GetRawCertData();
                file.Write(data, 0, data.Length);
                file.Close(); //Flushing isn't enough.
            }
            else
                throw new Exception("Cancelled by the user.");
        }

        /// <summary>
        /// The prompt, apart so that the trusted-thumbprint check above runs where no window can
        /// be shown (its UI types are loaded only when the prompt is really shown).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void AskToAccept(CertificateReceivedEventArgs e, string issues, bool show)
        {
            // dlg is read after Invoke returns, so the dialog must have been created and closed by
            // then.
            CertificateValidator dlg = null;
            GuiUtils.Invoke(() =>
            {
                dlg = new CertificateValidator(e.ServerCertificate, issues, show);
                dlg.ShowDialog();
            });

            e.AddToTrustedRoot = dlg.AddToTrustedList;
            e.Accept = dlg.Accepted;
        }

        /// <summary>
        /// With a certificate file set on the account, asks for its password and loads the
        /// certificate from that file. If that prompt is cancelled, or no file is set, the user
        /// picks a certificate in CertProvider.
        /// </summary>
        private void OnCertificateRequired(object sender, CertificateRequiredEventArgs e)
        {
            GuiUtils.Invoke(() =>
                          {
                              if (!string.IsNullOrEmpty(GetAccount().Certificate))
                              {
                                  var passwdDialog = new PasswordPrompt();
                                  if (passwdDialog.ShowDialog() == true)
                                  {
                                      var cert = new X509Certificate2(GetAccount().Certificate, passwdDialog.Password);
                                      e.Certificate = cert;
                                      return;
                                  }
                              }

                              //fallback: manual
                              var certpprovider = new CertProvider();
                              certpprovider.ShowDialog();
                              e.Certificate = certpprovider.SelectedCertificate;
                          });
        }

        /// <summary>
        /// Of the listed statuses, only CNCheckFailed sets show. Statuses not listed fall back to
        /// their enum name.
        /// </summary>
        private string CertificateStatusText(CertificateVerificationStatus status, int errorCode, ref bool show)
        {
            switch (status)
            {
                case CertificateVerificationStatus.CACertNotTrustedByTrustStore:
                    return "Certification authority for this certificate is not trusted";
                case CertificateVerificationStatus.CRLNotAvailable:
                    return "Certificate revocation list is unavailable";
                case CertificateVerificationStatus.ClientAuthCertNeeded:
                    return "Client authentication credential (certificate) is needed";
                case CertificateVerificationStatus.CNCheckFailed:
                    show = true;
                    return "The common name (CN) or subjectAlternativeName on the certificate does not match the hostname of the server";
                case CertificateVerificationStatus.DateInvalid:
                    return "Certificate has expired";
                case CertificateVerificationStatus.InvalidNameConstraints:
                    return "Name constraints are defined in the certificate";
                case CertificateVerificationStatus.KeyUsageIncorrect:
                    return "Certificate key usages incorrect";
                case CertificateVerificationStatus.Other:
                    return string.Format("Other error ({0})", errorCode);
            }

            return status.ToString();
        }

        private void OnHostKeyVerifying(object sender, HostKeyVerifyingEventArgs e)
        {
            e.Accept = true;
        }

        /// <summary>
        /// Creates a new client each time it runs and stamps the request time, so the next
        /// GetClient call within ten seconds skips the probe.
        /// </summary>
        public void Login()
        {
            _ftpClient = CreateFileSystem();
            ConnectWithRetry(_ftpClient);
            _lastRequest = DateTime.Now;
        }
    }
}
