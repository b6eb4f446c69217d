using System.Threading.Tasks;

namespace DalmeLio.Core.Base
{
    /// <summary>
    /// An Api whose account signs in with stored credentials (user name and password, keys, a
    /// share address) rather than OAuth: the add-account page asks it to try them.
    /// </summary>
    public interface IPasswordAuthorization
    {
        /// <summary>
        /// Connects with the account's current settings; throws with the provider's message when
        /// they are refused or the server cannot be reached.
        /// </summary>
        Task TestConnection();
    }
}
