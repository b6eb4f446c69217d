namespace SFTP.Models
{
    /// <summary>
    /// How an SFTP account logs on: with its password, with its private key file, or with both
    /// offered to the server (key first).
    /// </summary>
    public enum AuthType
    {
        Password,
        Key,
        Both
    }
}
