// Replacement for ComponentPro's certificate types (part of the not-served ComponentPro library):
// what DalmeLio's FTP provider reads from and sets on the certificate events of Ftp.
using System;
using System.Security.Cryptography.X509Certificates;

namespace ComponentPro.Security
{
    /// <summary>
    /// What is wrong with a server certificate; several flags at once.
    /// </summary>
    [Flags]
    public enum CertificateVerificationStatus
    {
        None = 0,
        CACertNotTrustedByTrustStore = 0x1,
        CRLNotAvailable = 0x2,
        ClientAuthCertNeeded = 0x4,
        CNCheckFailed = 0x8,
        DateInvalid = 0x10,
        InvalidNameConstraints = 0x20,
        KeyUsageIncorrect = 0x40,
        Other = 0x80
    }
}

namespace ComponentPro.Security.Certificates
{
    /// <summary>
    /// Raised for a server certificate that does not verify: the handler accepts it or not, and may
    /// ask for it to be added to the user's trusted roots.
    /// </summary>
    public class CertificateReceivedEventArgs : EventArgs
    {
        public CertificateReceivedEventArgs(X509Certificate2 serverCertificate, ComponentPro.Security.CertificateVerificationStatus status, int errorCode)
        {
            ServerCertificate = serverCertificate;
            Status = status;
            ErrorCode = errorCode;
        }

        public X509Certificate2 ServerCertificate { get; }

        public ComponentPro.Security.CertificateVerificationStatus Status { get; }

        /// <summary>
        /// The X509ChainStatusFlags of the chain when Status holds Other.
        /// </summary>
        public int ErrorCode { get; }

        public bool Accept { get; set; }

        public bool AddToTrustedRoot { get; set; }
    }

    /// <summary>
    /// Raised when the server asks for a client certificate; the handler sets Certificate (or
    /// leaves it null to go on without one).
    /// </summary>
    public class CertificateRequiredEventArgs : EventArgs
    {
        public X509Certificate2 Certificate { get; set; }
    }
}
