namespace SFTP.Models
{
    /// <summary>
    /// An account that connects to one server, by host name (or address) and port.
    /// </summary>
    public interface IServerAccount
    {
        string Host { get; set; }

        int Port { get; set; }
    }
}
