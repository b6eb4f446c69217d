using MediatR;
using DalmeLio.Core.Base;

namespace DalmeLio.Requests.Notifications.Misc
{
    /// <summary>
    /// Pushed when an account's live properties (quota, server details) were refreshed.
    /// </summary>
    public class AccountDynamicPropsUpdatedNotification : INotification
    {
        public AccountDynamicPropsUpdatedNotification()
        {
        }

        public AccountDynamicPropsUpdatedNotification(AccountBase account)
        {
            Account = account;
        }

        public AccountBase Account { get; set; }
    }
}
