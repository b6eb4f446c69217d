using System;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;

namespace LocalPC
{
    /// <summary>
    /// The computer's own disks as a storage account. It is the program's built-in local account
    /// (AccountsService.LocalAccount), created once and never stored, so it carries the ID reserved
    /// for it (AccountsService.Get(1000)). Its root is the whole machine: the drives on Windows,
    /// "/" elsewhere; entries keep their local path as ID.
    /// </summary>
    [Serializable]
    [Group("")]
    [AddDisabled]
    public class Account : AccountBase
    {
        /// <summary>
        /// The ID AccountsService.Get reserves for the local account.
        /// </summary>
        public const int LocalAccountId = 1000;

        public Account()
        {
            ID = LocalAccountId;
            Title = ProviderDisplayName;
        }

        public override string ProviderDisplayName => "Local PC";
    }
}
