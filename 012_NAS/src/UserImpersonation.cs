using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;

namespace NAS
{
    /// <summary>
    /// The Windows log-on under which the share is used: logs on as the account's user (its
    /// credentials serve the connections to the share) and runs the disk work as that user until
    /// disposed; the work awaited inside, on other threads, runs as that user too. A refused
    /// log-on throws. Where the operating system has no such log-on, the work runs as the
    /// program's own user.
    /// </summary>
    public sealed class UserImpersonation : IDisposable
    {
        private const int LogonNewCredentials = 9;
        private const int ProviderWinNT50 = 3;

        // The token follows the work across threads: each thread the work runs on takes it on,
        // and gives it up when the work leaves.
        private static readonly AsyncLocal<IntPtr> Current = new AsyncLocal<IntPtr>(OnCurrentChanged);

        private IntPtr _token;

        public UserImpersonation(string userName, string domain, string password)
        {
            UserName = userName;
            Domain = domain;
            if (!OperatingSystem.IsWindows())
                return;

            if (!LogonUser(userName, domain, password, LogonNewCredentials, ProviderWinNT50, out _token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            Current.Value = _token;
        }

        public string UserName { get; }

        public string Domain { get; }

        public void Dispose()
        {
            if (_token == IntPtr.Zero)
                return;
            Current.Value = IntPtr.Zero;
            CloseHandle(_token);
            _token = IntPtr.Zero;
        }

        private static void OnCurrentChanged(AsyncLocalValueChangedArgs<IntPtr> args)
        {
            if (args.CurrentValue != IntPtr.Zero)
                ImpersonateLoggedOnUser(args.CurrentValue);
            else
                RevertToSelf();
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool ImpersonateLoggedOnUser(IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool RevertToSelf();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
