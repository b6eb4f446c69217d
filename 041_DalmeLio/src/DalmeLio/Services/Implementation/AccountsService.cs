/*
 * Keeps the in-memory list of storage accounts in step with their database collection and loads
 * account types from plugin assemblies. Callers must run Init (or LoadServiceType) to fill
 * AccountTypes before the built-in account properties are read. The container must call OnBuiltUp
 * to open the collection before LoadAccounts, AddNewAccount, Replace, RemoveAccount, Update or
 * GetCopy. Add, remove, load and update each push a trigger notification after the list and
 * database have changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DalmeLio.Browser;
using DalmeLio.Browser.Cache;
using Serilog;
using DalmeLio.Browser.Misc;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models.Notifications.Account;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Core.Services.Storage;
using DalmeLio.Requests.Extensions;
using DalmeLio.Services.Entities;

namespace DalmeLio.Services.Implementation
{
    public sealed class AccountsService : IAccountsService, IBuildUpInitialize
    {
        #region Fields
        private AccountBase _localAccount;
        private AccountBase _webFileAccount;
        private AccountBase _dynamicFileAccount;
        private IDatabaseCollection<AccountBase> _accounts;

        /// <summary>
        /// Maps a plugin assembly's simple name to its exported types, for lookups by
        /// GetServiceExportedType.
        /// </summary>
        private readonly Dictionary<string, Type[]> _exportedTypes = new Dictionary<string, Type[]>();
        #endregion

        #region Properties
        public List<AccountBase> Accounts { get; } = new List<AccountBase>();

        public List<Type> AccountTypes { get; } = new List<Type>();

        /// <summary>
        /// LocalAccount and DynamicFileAccount both build the type from "DalmeLio.IO", but each
        /// caches its own instance.
        /// </summary>
        public AccountBase LocalAccount => GetAccount(ref _localAccount, "DalmeLio.IO");

        public AccountBase WebFileAccount => GetAccount(ref _webFileAccount, "DalmeLio.Web");

        public AccountBase DynamicFileAccount => GetAccount(ref _dynamicFileAccount, "DalmeLio.IO");

        /// <summary>
        /// Creates the instance on first read and caches it through the ref field. Single throws
        /// unless exactly one loaded type comes from that assembly.
        /// </summary>
        private AccountBase GetAccount(ref AccountBase account, string assemblyName) =>
            account ?? (account = (AccountBase) Activator.CreateInstance(AccountTypes.Single(at => at.Assembly.GetName().Name == assemblyName))); 
        #endregion

        #region DI dependencies
        /// <summary>
        /// Set by property injection rather than the constructor.
        /// </summary>
        public ITriggerService TriggerService { get; set; }

        public IStorageService StorageService { get; set; }

        public ISettingsService SettingsService { get; set; }
        #endregion

        public void AddNewAccount(AccountBase account)
        {
            Accounts.Add(account);
            // New accounts are assigned order index 1000 before being stored.
            account.OrderIndex = 1000;
            _accounts.Insert(account);
            // The cache is built only after the database insert.
            account.Cache = new FileEntryCache(account).BuildUp(false);

            OnAccountAdded(account);
        }
        public AccountBase Get(int id)
        {
            // IDs 1000, 1001 and 1002 are answered by the built-in accounts before the list is
            // searched.
            if (id == 1000)
                return LocalAccount;
            if (id == 1001)
                return WebFileAccount;
            if (id == 1002)
                return DynamicFileAccount;

            // SingleOrDefault returns null for an unknown ID but throws if two listed accounts
            // share it.
            return Accounts.SingleOrDefault(a => a.ID == id);
        }

        /// <summary>
        /// Reads from the database collection, not from the in-memory list.
        /// </summary>
        public AccountBase GetCopy(int id) => 
            _accounts.FindById(id);

        public void Replace(AccountBase oldAccount, AccountBase newAccount)
        {
            // The replacement takes over the old ID, so the delete and insert keep the same
            // database key. No trigger event is pushed here.
            newAccount.ID = oldAccount.ID;
            Accounts.Remove(oldAccount);
            _accounts.Delete(oldAccount.ID);
            Accounts.Add(newAccount);
            _accounts.Insert(newAccount);
            newAccount.Cache = new FileEntryCache(newAccount).BuildUp(false);
        }

        public void Init(string servicesFolder = null)
        {
            // Defaults to a "Plugins" folder beside the entry assembly. If that location is
            // unknown, the path becomes a relative "Plugins".
            if (servicesFolder == null)
                servicesFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location) ?? string.Empty, "Plugins");

            if(!Directory.Exists(servicesFolder))
                throw new DirectoryNotFoundException("No extensions available");

            var subDirectories = new DirectoryInfo(servicesFolder).EnumerateDirectories();
            foreach (var subDirectory in subDirectories)
            {
                // Only a DLL named after its folder is loaded; for example, Plugins/Foo must
                // contain Foo.dll, otherwise the folder is skipped.
                var filePath = Path.Combine(subDirectory.FullName, subDirectory.Name + ".dll");
                if (!File.Exists(filePath)) 
                    continue;

                // Loading happens outside the try, so a failure to load the assembly ends Init.
                var plugin = Assembly.LoadFrom(filePath);

                try
                {
                    var exportedTypes = plugin.GetExportedTypes();
                    _exportedTypes[plugin.GetName().Name] = exportedTypes;

                    // Exactly one public, concrete AccountBase subtype is required. If none or
                    // several exist, Single throws and the plugin adds no account type, though its
                    // exported types stay recorded.
                    var serviceType = exportedTypes.Single(t => t.IsPublic && typeof(AccountBase).IsAssignableFrom(t)
                                                                          && t != typeof(AccountBase) && !t.IsAbstract);

                    AccountTypes.Add(serviceType);
                }
                catch (Exception e)
                {
                    Log.Warning(e, "Error while loading storage plugin");
                }

                // Runs even when the account type lookup failed.
                ExtensionsManager.LoadAssembly(plugin);
            }
        }

        public void LoadServiceType(Type serviceType)
        {
            AccountTypes.Add(serviceType);
        }

        public Type GetServiceExportedType(string providerName, string exportedTypeName)
        {
            // Returns null for an unknown provider name instead of throwing.
            if (!_exportedTypes.ContainsKey(providerName))
                return null;

            return _exportedTypes[providerName].FirstOrDefault(t => t.Name == exportedTypeName);
        }

        public void RemoveAccount(AccountBase account)
        {
            Accounts.Remove(account);
            _accounts.Delete(account.ID);
            account.Cache.ResetCache();

            OnAccountRemoved(account);
        }

        public void Update(AccountBase account)
        {
            _accounts.Update(account);
            OnAccountUpdated(account);
        }

        public void LoadAccounts()
        {
            // The local account is always added first, and its order comes from SettingsCommon
            // rather than from the database.
            Accounts.Add(LocalAccount);
            LocalAccount.Cache = new FileEntryCache(LocalAccount).BuildUp(false);
            var settings = SettingsService.GetSettings<Models.SettingsCommon>();
            LocalAccount.OrderIndex = settings.LocalAccountOrder;
            
            var rows = _accounts.FindAll();
            foreach (var row in rows)
            {
                try
                {
                    // The cache is built before the row is added, so a row whose cache fails is
                    // logged and left out of the list.
                    row.Cache = new FileEntryCache(row).BuildUp(false);
                    Accounts.Add(row);
                    OnAccountLoaded(row);
                }
                catch (Exception e)
                {
                    Log.Warning(e, "Error while loading accounts");
                }
            }
        }

        #region Event methods
        private void OnAccountLoaded(AccountBase account)
        {
            TriggerService.Push(new StorageLoaded(account));
        }

        private void OnAccountAdded(AccountBase account)
        {
            TriggerService.Push(new StorageAdded(account));
        }

        private void OnAccountRemoved(AccountBase account)
        {
            TriggerService.Push(new StorageRemoved(account));
        }

        private void OnAccountUpdated(AccountBase account)
        {
            TriggerService.Push(new AccountUpdated(account));
        }
        #endregion

        #region IBuildUpInitialize
        public void OnBuiltUp()
        {
            // Assigns the collection that all persistence methods use. Before this runs, they
            // would find it null.
            _accounts = StorageService.GetDatabase(Constants.DbName).GetCollection<AccountBase>(AccountEntity.CN);
        }
        #endregion
    }
}
