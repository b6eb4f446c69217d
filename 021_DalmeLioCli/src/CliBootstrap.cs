/*
 * Performs one-time CLI setup: routes assembly resolution to the install folder, registers
 * app-info and database providers, initializes and unlocks the vault, then builds settings, the
 * service container, accounts and localization. Each step reads providers set by earlier ones, so
 * the order matters. The lock and the completion flag turn every call after a finished one into a
 * no-op.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Services.Implementation;
using DalmeLio.Services.Implementation.Storage;
using System;
using System.Reflection;

namespace DalmeLio.Cli
{
    /// <summary>
    /// CLI-side bring-up. Must run before any CLI verb does real work.
    /// </summary>
    public static class CliBootstrap
    {
        /// <summary>
        /// _initialized is set only after every step succeeds, so a call that throws leaves it
        /// false and the next call starts over from the top.
        /// </summary>
        private static readonly object _lock = new object();
        private static bool _initialized;

        public static void Initialize()
        {
            lock (_lock)
            {
                if (_initialized) return;

                // BaseDirectory is the fallback when ApplicationBase is null, and this folder
                // roots every path built below.
                var baseDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase
                              ?? AppDomain.CurrentDomain.BaseDirectory;
                Misc.DynamicAssemblyLoader.SetAssemblyDirectories(baseDir);
                AppDomain.CurrentDomain.AssemblyResolve += Misc.DynamicAssemblyLoader.OnLoadAssembly;

                // Wire the app info and database providers before unlocking.
                AppInfoProvider.Set(DalmeLio.Services.Implementation.AppInfoService.Create());
                // The storage service takes the app-info instance, so AppInfoProvider must be set
                // first.
                DatabaseProvider.Set(new LiteDbStorageService(AppInfoProvider.Instance));

                DalmeLio.Core.Security.AppVault.Initialize();
                Misc.CliUnlock.EnsureUnlocked();

                // Safe to read settings now.
                SettingsProvider.Set(new SettingsService());

                // Force-load DalmeLio.Requests.
                Assembly.Load(typeof(DalmeLio.Requests.RequestsServiceModule).Assembly.GetName());

                var servicesDir = System.IO.Path.Combine(baseDir, "Services");
                var appsDir = System.IO.Path.Combine(baseDir, "Apps");
                var modulesDir = System.IO.Path.Combine(baseDir, "Modules");

                // Only the Services folder is checked here; Apps and Modules go to the container
                // without an existence check.
                if (!System.IO.Directory.Exists(servicesDir))
                    throw new System.IO.DirectoryNotFoundException(
                        $"DalmeLio install dir is broken: missing '{servicesDir}'. " +
                        "dalmelio-cli.exe must run from the same folder as DalmeLio.exe.");

                ContainerService.Initialize(
                    new[] { servicesDir, appsDir, modulesDir }
                );

                AccountsProvider.SetProvider(new AccountsService().BuildUp<AccountsService>(false));
                SettingsProvider.Set(new SettingsService());
                // Init reads from the Services folder and runs before LoadAccounts.
                AccountsProvider.Instance.Init(servicesDir);
                AccountsProvider.Instance.LoadAccounts();

                InitializeLocalization();

                _initialized = true;
            }
        }

        private static void InitializeLocalization()
        {
            try
            {
                var s = SettingsProvider.Instance.GetSettings<DalmeLio.Models.SettingsCommon>();
                var svc = new LocalizationService();
                // Settings may come back null, in which case a null language is passed to
                // SetLanguage.
                svc.SetLanguage(s?.Language);
                Loc.Set(svc);
            }
            catch (Exception)
            {
                // Localization failure should not block CLI startup.
            }
        }
    }
}
