namespace WebDav.Models
{
    /// <summary>
    /// How a WebDAV account signs its requests: not set (no credentials are sent), with the user
    /// name and password when the server asks for them, or as an anonymous user.
    /// </summary>
    public enum AuthType
    {
        Unspecified,
        Basic,
        Unauthenticated
    }
}
