/*
 * Hands out connected SFTP clients for one account from a fixed set of reusable connections.
 * SftpClientPool fills a bounded queue with SftpClientWrapper instances. Execute takes one
 * wrapper, blocking while all are in use, runs the caller's delegate on that wrapper's client and
 * always puts the wrapper back. Each wrapper connects lazily on its first GetClient, probes an
 * idle connection at most every ten seconds, and rebuilds the client when the probe fails or the
 * connection has dropped. Exceptions maps SSH.NET exception types to short texts for the user.
 */
using Renci.SshNet;
using Renci.SshNet.Common;
using SFTP.Settings;
using System;
using System.Collections.Concurrent;


namespace SFTP.Logic
{
    public static class Exceptions
    {
        /// <summary>
        /// Only the listed exception types get a fixed text; any other SshException is reported as
        /// the prefix followed by its own Message.
        /// </summary>
        public static string GetFriendlyMessage(SshException ex)
        {
            return ex switch
            {
                Renci.SshNet.Common.SshAuthenticationException _ => "Authentication failed",
                Renci.SshNet.Common.SshConnectionException _ => "Could not connect to server",
                Renci.SshNet.Common.SshOperationTimeoutException _ => "Operation timed out",
                Renci.SshNet.Common.ProxyException _ => "Proxy connection failed",
                Renci.SshNet.Common.SftpPermissionDeniedException _ => "Permission denied on server",
                Renci.SshNet.Common.SftpPathNotFoundException _ => "Path not found",
                _ => "SSH Error: " + ex.Message,
            };
        }
    }

    public class SftpClientWrapper
    {
        /// <summary>
        /// Null until the first GetClient; on every reconnect the old instance is disposed and
        /// replaced.
        /// </summary>
        private SftpClient _client;
        private readonly Account _account;
        private readonly SftpSettings _settings;
        private readonly Action<SftpClient> _onInit;
        private readonly Action<SftpClient> _onConnected;
        /// <summary>
        /// Serialises connect, probe and reconnect, so two callers of the same wrapper never
        /// rebuild _client at the same time.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Time of the last connect or probe; KeepAlive measures the idle interval from it.
        /// </summary>
        private DateTime _lastKeepAlive;

        public SftpClientWrapper(Account account, SftpSettings settings, Action<SftpClient> onInit = null, Action<SftpClient> onConnected = null)
        {
            _account = account;
            _settings = settings;
            _onInit = onInit;
            _onConnected = onConnected;
        }

        public SftpClient GetClient()
        {
            lock (_lock)
            {
                // A missing or disconnected client is rebuilt, while a live one is only probed.
                if (_client == null || !IsAlive(_client))
                {
                    Connect();
                }
                else
                {
                    KeepAlive();
                }
                return _client;
            }
        }

        private void KeepAlive()
        {
            // Probes only after more than 10 seconds, e.g. 11 seconds after the last probe, so
            // frequent callers don't pay a round trip each time; a failed IsAlive check also
            // forces the probe.
            if ((DateTime.Now - _lastKeepAlive).TotalSeconds > 10 || !IsAlive(_client))
            {
                try
                {
                    // Lists the home folder, or the root when no home path is set, as a cheap
                    // request that fails on a stale session and triggers the reconnect below.
                    _client.ListDirectory(_account.HomePath ?? "/");
                }
                catch (Exception)
                {
                    _client.Disconnect();
                    Connect();
                }
            }
            _lastKeepAlive = DateTime.Now;
        }

        private bool IsAlive(SftpClient client)
        {
            try
            {
                // Any exception from IsConnected is treated as not alive.
                return client.IsConnected;
            }
            catch
            {
                return false;
            }
        }

        private void Connect()
        {
            _client?.Dispose();
            _client = Create(_account);
            // onInit runs before Connect, so it can adjust the client before the session opens,
            // and onConnected runs after it. If Connect throws, _client keeps the new unconnected
            // instance and the next GetClient tries again.
            _onInit?.Invoke(_client);
            _client.Connect();
            _onConnected?.Invoke(_client);
            _lastKeepAlive = DateTime.Now;
        }

        private SftpClient Create(Account account)
        {
            ConnectionInfo connectionInfo;

            // Both with a key file offers key and then password authentication. Both or Key
            // without a key file falls through to password only.
            if (account.AuthType == Models.AuthType.Both && !string.IsNullOrEmpty(account.PrivateKeyFilePath))
            {
                var keyFile = PrivateKeyLoader.LoadPrivateKey(account.PrivateKeyFilePath, account.PrivateKeyFilePassphrase);
                var keyMethod = new PrivateKeyAuthenticationMethod(account.Username, keyFile);
                var passwordMethod = new PasswordAuthenticationMethod(account.Username, account.Password ?? string.Empty);
                connectionInfo = new ConnectionInfo(account.Host, account.Port, account.Username, keyMethod, passwordMethod);
            }
            else if (account.AuthType == Models.AuthType.Key && !string.IsNullOrEmpty(account.PrivateKeyFilePath))
            {
                var keyFile = PrivateKeyLoader.LoadPrivateKey(account.PrivateKeyFilePath, account.PrivateKeyFilePassphrase);
                var keyMethod = new PrivateKeyAuthenticationMethod(account.Username, keyFile);
                connectionInfo = new ConnectionInfo(account.Host, account.Port, account.Username, keyMethod);
            }
            else
            {
                var passwordMethod = new PasswordAuthenticationMethod(account.Username ?? string.Empty, account.Password ?? string.Empty);
                connectionInfo = new ConnectionInfo(account.Host, account.Port, account.Username, passwordMethod);
            }

            // The timeout is at least one second, so a setting of 0 or -5 becomes 1.
            connectionInfo.Timeout = TimeSpan.FromSeconds(Math.Max(1, _settings.ConnectionTimeoutSeconds));

            return new SftpClient(connectionInfo);
        }
    }

    public class SftpClientPool
    {
        private readonly BlockingCollection<SftpClientWrapper> _clients;

        public SftpClientPool(int maxClients, Account account, SftpSettings settings, Action<SftpClient> onInit = null, Action<SftpClient> onConnected = null)
        {
            // Capacity equals the pool size, so the loop below leaves the queue full with every
            // wrapper. BlockingCollection rejects a bound below 1.
            _clients = new BlockingCollection<SftpClientWrapper>(maxClients);
            for (int i = 0; i < maxClients; i++)
            {
                _clients.Add(new SftpClientWrapper(account, settings, onInit, onConnected));
            }
        }

        public T Execute<T>(Func<SftpClient, T> func)
        {
            // Blocks until another caller returns a wrapper. The finally block puts it back even
            // when the delegate or the connect throws.
            var wrapper = _clients.Take();
            try
            {
                return func(wrapper.GetClient());
            }
            finally
            {
                _clients.Add(wrapper);
            }
        }

        public void Execute(Action<SftpClient> action)
        {
            // Same take, use and return cycle as the generic overload, for delegates without a
            // result.
            var wrapper = _clients.Take();
            try
            {
                action(wrapper.GetClient());
            }
            finally
            {
                _clients.Add(wrapper);
            }
        }
    }


}
