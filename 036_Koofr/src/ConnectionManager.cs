/*
 * Koofr's connection manager, with all behaviour inherited from ConnectionManagerBase.
 */
using DalmeLio.Core.Base;

namespace Koofr
{
    public class ConnectionManager : ConnectionManagerBase
    {
        public ConnectionManager(AccountBase account) : base(account)
        {
        }
    }
}
