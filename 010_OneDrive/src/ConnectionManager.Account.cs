using DalmeLio.Core.Base;

namespace OneDrive
{
    public partial class ConnectionManager
    {
        /// <summary>
        /// Passes the account to the base constructor; nothing else is set here.
        /// </summary>
        public ConnectionManager(AccountBase account) : base(account)
        {
        }
    }
}
