/*
 * Keeps one connection manager per account ID, creating it on first request inside a single lock
 * so that concurrent callers for the same account share one instance. The concrete type is
 * whatever the account's provider exports under "ConnectionManager", falling back to
 * ConnectionManagerBase. Removing the cached entry makes the next call build a fresh manager.
 */
using System;
using System.Collections.Generic;
using DalmeLio.Core.Misc;

namespace DalmeLio.Core.Base
{
public static class ConnectionManagerProvider
    {
#region types/fields

private static readonly Dictionary<int, ConnectionManagerBase> ConnectionManagers = new Dictionary<int, ConnectionManagerBase>();
        private static readonly object LockObject = new object();

#endregion

#region public methods

public static ConnectionManagerBase GetConnectionManager(this AccountBase account)
        {
            lock (LockObject)
            {
                if (ConnectionManagers.TryGetValue(account.ID, out ConnectionManagerBase manager))
                    return manager;

                // The account is the only constructor argument, so each exported manager type
                // needs a constructor that takes it.
                return ConnectionManagers[account.ID] = CreateConnectionManager(account);
            }
        }

#endregion

#region private methods

private static ConnectionManagerBase CreateConnectionManager(AccountBase account)
        {
            return (ConnectionManagerBase)Activator.CreateInstance(
                AccountsProvider.Instance.GetServiceExportedType(account.ProviderName, "ConnectionManager") ?? typeof(ConnectionManagerBase),
                account).BuildUp();
        }

        public static void RemoveCachedConnectionManager(this AccountBase account)
        {
            lock (LockObject)
                ConnectionManagers.Remove(account.ID);
        }

#endregion
    }
}
