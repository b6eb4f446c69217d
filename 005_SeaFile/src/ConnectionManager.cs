/*
 * Seafile connection manager; its behaviour comes from ConnectionManagerBase, given the account.
 */
using DalmeLio.Core.Base;

namespace SeaFile
{
    public class ConnectionManager : ConnectionManagerBase
    {
        public ConnectionManager(AccountBase account) : base(account)
        {
        }
    }
}
