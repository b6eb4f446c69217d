/*
 * MediatR notifications announcing account changes: updated, storage removed, loaded or added.
 * Each carries only the affected account, held read-only by the shared abstract base. Handlers
 * therefore tell events apart by their type alone.
 */
using DalmeLio.Core.Base;
using MediatR;

namespace DalmeLio.Core.Models.Notifications.Account
{
    public abstract class AccountEventArgs : INotification
    {
        /// <summary>
        /// Set once at construction; null is not rejected.
        /// </summary>
        private readonly AccountBase account;

        protected AccountEventArgs(AccountBase account)
        {
            this.account = account;
        }

        public AccountBase Account => account;
    }

    public class AccountUpdated : AccountEventArgs
    {
        public AccountUpdated(AccountBase account) : base(account)
        {
        }
    }

    public class StorageRemoved : AccountEventArgs
    {
        public StorageRemoved(AccountBase account) : base(account)
        {
        }
    }

    public class StorageLoaded : AccountEventArgs
    {
        public StorageLoaded(AccountBase account) : base(account)
        {
        }
    }

    public class StorageAdded : AccountEventArgs
    {
        public StorageAdded(AccountBase account) : base(account)
        {
        }
    }
}
