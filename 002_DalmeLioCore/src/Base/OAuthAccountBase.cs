/*
 * Base for accounts that sign in with OAuth, keeping their tokens alongside the common account
 * data.
 */
using DalmeLio.Core.Models;

namespace DalmeLio.Core.Base
{
    public abstract class OAuthAccountBase : AccountBase
    {
        protected OAuthAccountBase() : base()
        {
        }

#region public methods

public OAuthTokens Tokens { get; set; }

#endregion
    }
}
