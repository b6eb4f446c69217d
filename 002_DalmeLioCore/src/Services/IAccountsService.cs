using System;
using System.Collections.Generic;
using DalmeLio.Core.Base;

namespace DalmeLio.Core.Services
{
    /// <summary>
    /// The live list of storage accounts and the account types of the loaded provider plug-ins.
    /// </summary>
    public interface IAccountsService
    {
        List<AccountBase> Accounts { get; }

        List<Type> AccountTypes { get; }

        AccountBase LocalAccount { get; }

        AccountBase WebFileAccount { get; }

        AccountBase DynamicFileAccount { get; }

        void Init(string servicesFolder = null);

        void LoadAccounts();

        void LoadServiceType(Type serviceType);

        Type GetServiceExportedType(string providerName, string exportedTypeName);

        /// <summary>
        /// The provider name is the simple name of the assembly that defines the account type. A
        /// null type throws NullReferenceException.
        /// </summary>
        string GetServiceProviderNameByAccountType(Type accountType) => accountType.Assembly.GetName().Name;

        AccountBase Get(int id);

        AccountBase GetCopy(int id);

        void AddNewAccount(AccountBase account);

        void Replace(AccountBase oldAccount, AccountBase newAccount);

        void Update(AccountBase account);

        void RemoveAccount(AccountBase account);
    }
}
