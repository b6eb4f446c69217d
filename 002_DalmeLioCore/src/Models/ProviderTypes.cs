namespace DalmeLio.Core.Models
{
    /// <summary>
    /// Provider groups of <see cref="StorageServiceEntry.ProviderType"/>.
    /// </summary>
    public static class ProviderTypes
    {
        public const string Fairdrive = "Fairdrive";
        public const string WebDev = "WebDav";
        public const string Ftp = "FTP";
    }
}
