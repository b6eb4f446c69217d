/*
 * Extends NetworkCredential with an AuthType value that the public constructor stores alongside
 * user name and password, passing an empty domain to the base class.
 */
using System.Net;
using WebDav.Models;

internal sealed class AuthCredentials : NetworkCredential
{
    private AuthType authType;

    public AuthCredentials(string userName, string password, AuthType authType)
        : this(userName, password, string.Empty, authType)
    {
    }

    /// <summary>
    /// Reached only through the public constructor, so the domain is always empty.
    /// </summary>
    private AuthCredentials(string userName, string password, string domain, AuthType authType)
        : base(userName, password, domain)
    {
        this.SetAuthType(authType);
    }

    public AuthType GetAuthType()
    {
        return this.authType;
    }

    public void SetAuthType(AuthType value)
    {
        this.authType = value;
    }
}
