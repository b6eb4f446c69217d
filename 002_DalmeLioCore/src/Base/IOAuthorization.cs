using System.Threading.Tasks;

namespace DalmeLio.Core.Base
{
    /// <summary>
    /// API of a provider that signs accounts in with OAuth: the add-account wizard opens the
    /// authorization URL in the browser and hands the redirect's code (and state) back.
    /// </summary>
    public interface IOAuthorization
    {
        /// <summary>URL of the provider's sign-in page; <paramref name="state"/> comes back with the redirect.</summary>
        Task<string> GetAuthorizationUrl(string state);

        /// <summary>Exchanges the code from the redirect (code, then state) for the account's tokens.</summary>
        Task ExchangeAuthToken(params string[] param);
    }
}
