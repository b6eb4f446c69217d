/*
 * Keeps the in-memory list of storage accounts in step with the accounts collection of the user
 * database and announces each change through TriggerService. Init loads each provider DLL and
 * records its exported types and its one AccountBase subtype. AccountTypes must be filled by Init
 * or LoadServiceType before the three built-in account properties are read. OnBuiltUp must bind
 * the collection before any method that touches storage. LoadAccounts then restores the local
 * account and every stored account, each with a newly built FileEntryCache. It also counts
 * plain-text reads through VaultMapping and, when any occurred, saves accounts and some settings
 * again, which it logs as encrypting them at rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DalmeLio.Browser.Misc;
using DalmeLio.Core;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Notifications.Account;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Core.Services;
using DalmeLio.Core.Services.Storage;
using DalmeLio.Models;
using Serilog;

namespace DalmeLio.Services.Implementation;

public sealed class AccountsService : IAccountsService, IBuildUpInitialize
{
    public List<AccountBase> Accounts { get; } = new();
    public List<Type> AccountTypes { get; } = new();
    /// <summary>
    /// Exported types of each loaded provider assembly, keyed by assembly simple name; read by
    /// GetServiceExportedType.
    /// </summary>
    private readonly Dictionary<string, Type[]> _exportedTypes = new();
    /// <summary>
    /// Built-in accounts, created on first access by GetAccount rather than loaded from the
    /// database.
    /// </summary>
    private AccountBase _localAccount;
    private AccountBase _webFileAccount;
    private AccountBase _dynamicFileAccount;
    private IDatabaseCollection<AccountBase> _accounts;

    public AccountsService()
    {
    }

    public AccountBase LocalAccount => GetAccount(ref _localAccount, AccountProviderNames.LocalAssembly);

    public AccountBase WebFileAccount => GetAccount(ref _webFileAccount, AccountProviderNames.WebFileAssembly);

    public AccountBase DynamicFileAccount => GetAccount(ref _dynamicFileAccount, AccountProviderNames.DynamicFileAssembly);

    private AccountBase GetAccount(ref AccountBase account, string assemblyName)
    {
        // Single throws unless exactly one registered type comes from the named assembly, for
        // example when Init has not run yet. The instance is stored in the field passed by ref, so
        // later reads return the same object.
        return account ??= (AccountBase) Activator.CreateInstance(AccountTypes.Single(a => a.Assembly.GetName().Name == assemblyName));
    }

    #region IAccountsService Implementation

    public ITriggerService TriggerService { get; set; }
    public IStorageService StorageService { get; set; }
    public ISettingsService SettingsService { get; set; }

    public void AddNewAccount(AccountBase account)
    {
        Accounts.Add(account);

        // Every newly added account starts at order index 1000, whatever value it had before.
        account.OrderIndex = 1000;

        // The account is persisted before its cache is built and before StorageAdded is pushed.
        _accounts.Insert(account);

        account.Cache = new FileEntryCache(account).BuildUp(false);

        OnAccountAdded(account);
    }

    public AccountBase Get(int id)
    {
        // IDs 1000 to 1002 are resolved through the built-in account properties instead of the
        // list. Any other ID is looked up in Accounts, giving null when absent and throwing if two
        // accounts share it.
        if (id == 1000) {
            return LocalAccount;
        }

        if (id == 1001) {
            return WebFileAccount;
        }

        if (id == 1002) {
            return DynamicFileAccount;
        }

        return Accounts.SingleOrDefault(a => a.ID == id);
    }

    public AccountBase GetCopy(int id)
    {
        // Reads from the database collection rather than the in-memory Accounts list.
        return _accounts.FindById(id);
    }

    public void Replace(AccountBase oldAccount, AccountBase newAccount)
    {
        // The new account takes over the old ID. The old record is deleted before the new one is
        // inserted, so the ID is free again. Unlike AddNewAccount and RemoveAccount, no trigger is
        // pushed.
        newAccount.ID = oldAccount.ID;

        Accounts.Remove(oldAccount);
        _accounts.Delete(oldAccount.ID);

        Accounts.Add(newAccount);
        _accounts.Insert(newAccount);

        newAccount.Cache = new FileEntryCache(newAccount).BuildUp(false);
    }

    public void Init(string servicesFolder = null)
    {
        if (servicesFolder == null) {
            // Defaults to the providers folder beside the entry assembly; when no directory can be
            // taken from its location, the result is the providers folder name alone.
            servicesFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location) ?? string.Empty,
                Global.ProvidersDirName);
        }

        if (!Directory.Exists(servicesFolder)) {
            throw new DirectoryNotFoundException("Account services folder not found");
        }

        var itemsFound = new DirectoryInfo(servicesFolder).EnumerateDirectories();

        foreach (var item in itemsFound) {
            // Only a DLL named after its own folder is loaded, for example Foo/Foo.dll. Folders
            // without one are skipped.
            var servicePath = Path.Combine(item.FullName, item.Name + ".dll");

            if (!File.Exists(servicePath)) {
                continue;
            }

            var assembly = Assembly.LoadFrom(servicePath);

            try {
                var exportedTypes = assembly.GetLoadableExportedTypes();
                _exportedTypes[assembly.GetName().Name] = exportedTypes;
                // Single requires exactly one AccountBase-assignable exported type; zero or
                // several throw and are only logged. The exported types were already recorded
                // above, so GetServiceExportedType still sees them, and the assembly still reaches
                // ExtensionsManager below.
                var accountType = exportedTypes.Single(t => typeof(AccountBase).IsAssignableFrom(t));
                AccountTypes.Add(accountType);
            } catch (Exception e) {
                Log.Warning(e, "Can't find Account types in assembly");
            }

            ExtensionsManager.LoadAssembly(assembly);
        }
    }

    public void LoadServiceType(Type serviceType)
    {
        AccountTypes.Add(serviceType);
    }

    public Type GetServiceExportedType(string providerName, string exportedTypeName)
    {
        if (!_exportedTypes.ContainsKey(providerName)) {
            return null;
        }
        // Returns null for an unknown provider or when no exported type has the given simple name.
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
        // The local account joins the in-memory list, but its order comes from SettingsCommon
        // rather than the database.
        Accounts.Add(LocalAccount);
        LocalAccount.Cache = new FileEntryCache(LocalAccount).BuildUp(false);
        var settings = SettingsService.GetSettings<SettingsCommon>();

        LocalAccount.OrderIndex = settings.LocalAccountOrder;

        // The counter is reset just before FindAll, so hadPlainText reflects only plain-text
        // values read while loading stored accounts.
        VaultMapping.ResetPlainReadCount();
        var accounts = _accounts.FindAll();
        var hadPlainText = VaultMapping.GetPlainReadCount() > 0;

        foreach (var account in accounts) {
            // An account whose cache fails to build is logged and left out of Accounts. It is
            // still in accounts, so it is still saved again below if plain text was seen.
            try {
                account.Cache = new FileEntryCache(account).BuildUp(false);
                Accounts.Add(account);
                OnAccountLoaded(account);
            } catch (Exception e) {
                Log.Warning(e, "Failed to load account via DLL.");
            }
        }

        if (hadPlainText) {
            EncryptPlainTextAccounts(accounts);
        }

        EncryptPlainTextSettings();
    }

    private void EncryptPlainTextAccounts(List<AccountBase> accounts)
    {
        var migrated = 0;

        foreach (var account in accounts) {
            try {
                // Every account read is saved again, not only those that held plain text. A
                // failure is logged for that account and is left out of the count.
                _accounts.Update(account);
                migrated++;
            } catch (Exception e) {
                Log.Warning(e, "Failed to encrypt account storage during migration: id {AccountId}", account.ID);
            }
        }

        Log.Information("Encrypted {Count} plain-text account storages at rest", migrated);
    }

    private void EncryptPlainTextSettings()
    {
        try {
            // If SettingsService already holds these settings from an earlier call, no database
            // read happens here and the counter stays at zero, so nothing is saved.
            VaultMapping.ResetPlainReadCount();
            var email = SettingsService.GetSettings<SettingsEmail>();
            var telegram = SettingsService.GetSettings<SettingsTelegram>();
            var hadPlainText = VaultMapping.GetPlainReadCount() > 0;

            if (!hadPlainText) {
                return;
            }

            // Only settings that have a secret set are saved; an empty password or API key leaves
            // that object as it is.
            if (!string.IsNullOrEmpty(email.Password)) {
                email.Save();
            }

            if (!string.IsNullOrEmpty(telegram.ApiKey)) {
                telegram.Save();
            }
        } catch (Exception e) {
            Log.Warning(e, "Failed to encrypt plain-text settings at rest");
        }
    }

    #endregion

    #region Triggers

    /// <summary>
    /// Each lifecycle event is pushed as its own notification type: loaded, added and removed use
    /// Storage types, and updates use AccountUpdated.
    /// </summary>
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

    /// <summary>
    /// Binds the accounts collection of the default user database, which every storage-touching
    /// method above uses.
    /// </summary>
    public void OnBuiltUp()
    {
        _accounts = StorageService.GetDatabase().GetCollection<AccountBase>("accounts");
    }
}
