namespace DalmeLio.Core.Models
{
    /// <summary>
    /// How a cloud document is opened in its provider's web editor: signed in to the account
    /// (Browser), through a public link the app creates and revokes (PublicLink), or through the
    /// file's own link (FTPFileLink). AutoDetect asks the user each time.
    /// </summary>
    public enum DocEditOpenMode
    {
        AutoDetect,
        Browser,
        PublicLink,
        FTPFileLink,
        Ask = AutoDetect,
        Edit = Browser,
        Default = PublicLink,
        ReadOnly = PublicLink
    }
}
