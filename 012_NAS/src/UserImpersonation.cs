using System;

namespace NAS
{
    /// <summary>
    /// Stand-in for the Windows log-on under which the share is used: on Windows the program would
    /// log on as the account's user (LogonUser) and run the disk work as that user until disposed.
    /// Here the work runs as the program's own user; the credentials are kept but not used.
    /// </summary>
    public sealed class UserImpersonation : IDisposable
    {
        public UserImpersonation(string userName, string domain, string password)
        {
            UserName = userName;
            Domain = domain;
        }

        public string UserName { get; }

        public string Domain { get; }

        public void Dispose()
        {
        }
    }
}
