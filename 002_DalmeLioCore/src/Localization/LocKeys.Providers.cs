namespace DalmeLio.Core.Localization
{
    /// <summary>
    /// Keys of the storage provider plug-ins (SFTP).
    /// </summary>
    public static partial class LocKeys
    {
        public const string Sftp = "SFTP";

        // Connection details an SFTP account shows (its DynamicProps).
        public const string CurrentKeyExchangeAlgorithm = "CurrentKeyExchangeAlgorithm";
        public const string CurrentServerEncryption = "CurrentServerEncryption";
        public const string CurrentClientEncryption = "CurrentClientEncryption";
        public const string CurrentClientHmacAlgorithm = "CurrentClientHmacAlgorithm";
        public const string CurrentHostKeyAlgorithm = "CurrentHostKeyAlgorithm";
        public const string CurrentServerCompressionAlgorithm = "CurrentServerCompressionAlgorithm";
        public const string CurrentClientCompressionAlgorithm = "CurrentClientCompressionAlgorithm";
        public const string ServerVersion = "ServerVersion";
        public const string ClientVersion = "ClientVersion";

        // Private key file messages.
        public const string PpkKeysNotSupported = "PpkKeysNotSupported";
        public const string PrivateKeyFileIsProtectedButPassphraseIsNotSpecified = "PrivateKeyFileIsProtectedButPassphraseIsNotSpecified";
        public const string PrivateKeyFileIsInvalidOrPassphraseIsWrong = "PrivateKeyFileIsInvalidOrPassphraseIsWrong";

        // The first line of key files in formats the SFTP login does not take: PuTTY's .ppk files
        // and OpenSSH public key lines chosen in place of the private key.
        public const string AlgorithmPpkVersion1 = "PuTTY-User-Key-File-1:";
        public const string AlgorithmPpkVersion2 = "PuTTY-User-Key-File-2:";
        public const string AlgorithmPpkVersion3 = "PuTTY-User-Key-File-3:";
        public const string AlgorithmEcsPpkVersion1 = "PuTTY-User-Key-File-1: ecdsa";
        public const string AlgorithmRsaOpenSshVersion = "ssh-rsa ";
        public const string AlgorithmDssOpenSshVersion = "ssh-dss ";
    }
}
