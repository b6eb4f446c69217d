using System.Threading.Tasks;

namespace DalmeLio.Core.Base
{
    /// <summary>
    /// An Api whose OAuth access token can be renewed with its refresh token.
    /// </summary>
    public interface ITokenRefresh
    {
        Task RefreshToken();
    }
}
