/*
 * Runs application startup from the parsed launch verb. Installer flags take a short path that
 * ends by shutting the application down. Otherwise startup checks for updates and stops if another
 * instance answers. It then stores the verb options in Global, prepares the dispatcher and
 * services, and shows the tabbed main window. InitializeServices sets up migration, storage,
 * vault, settings, optional resource assemblies, skin and localization in a fixed order, and every
 * later step reads what an earlier one set up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Threading;
using NeatView.Misc;
using NeatView.Views;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using DalmeLio.Models;
using DalmeLio.Models.CommandLineVerbs;
using DalmeLio.Services.Implementation;
using DalmeLio.Services.Implementation.Storage;
using DalmeLio.ViewModels;
using Squirrel;

public class AppStartup
{
    public virtual void Execute(LaunchVerb launchVerb)
    {
        var browseVerb = (BrowseVerb) launchVerb;

        // The installer flags are tested in the order install, updated, uninstall. Each handler
        // ends in ShutdownApplication, so none of them reaches normal startup.
        if (browseVerb.SquirrelInstall)
        {
            OnSquirrelInstall();
        }
        else if (browseVerb.SquirrelUpdated)
        {
            OnSquirrelUpdated();
        }
        else if (browseVerb.SquirrelUninstall)
        {
            OnSquirrelUninstall();
        }
        else
        {
            UpdateChecker.CheckForUpdate();

            // A second instance stops startup with OperationCanceledException, after the update
            // check has already run.
            if (this.IsAnotherInstanceRunning())
            {
                throw new OperationCanceledException();
            }

            Global.LaunchVerb = launchVerb;
            Global.IsTestMode = browseVerb.TestMode;
            Global.SimulateFirstLaunch = browseVerb.SimulateFirstLaunch;
            DispatcherHelper.Initialize();
            InitializeServices();
            ShowMainWindow(browseVerb);
        }
    }

    private bool IsAnotherInstanceRunning()
    {
        var args = Environment.GetCommandLineArgs();

        // Any argument beyond the executable path skips the check and reports that no other
        // instance is running.
        if (args.Length > 1)
        {
            return false;
        }
        else
        {
            // Otherwise a window message goes to the processes that share this process's name. An
            // instance counts as running only when that send returns true.
            if (!WindowProcUtil.SendWndMessageToAllProcesses(StringTable.Lookup(807473103), System.Diagnostics.Process.GetCurrentProcess().ProcessName, null, false))
            {
                return false;
            }
        }

        return true;
    }

    protected static void InitializeServices()
    {
        try
        {
            // Data files are migrated before the database opens. The settings service is
            // registered and loaded before the skin and language below are read from it.
            DataFileMigration.MigrateDataFiles();

            var databaseService =
                new LiteDbStorageService(AppInfoProvider.Instance);
            DatabaseProvider.Set(databaseService);
            // The app lock's vault is read before any setting, as the command line does; a vault
            // with a password stays locked until the initialization dialog unlocks it.
            DalmeLio.Core.Security.AppVault.Initialize();

            SettingsProvider.Set(new SettingsService());

            SettingsStore.LoadSetting(AppInfoProvider.Instance.DataDir);

            // Skin
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();

            // Compares the simple assembly name, so version and culture do not affect the match.
            var dialogsAssembly = assemblies.FirstOrDefault(i => i.GetName().Name == "DalmeLio.Dialogs");
            // Resources load only from assemblies that are already in the app domain; a missing
            // one is skipped.
            if (dialogsAssembly is not null)
            {
                ResourceLoader.LoadAssemblyResources(dialogsAssembly);
            }

            var backupSyncAssembly = assemblies.FirstOrDefault(i => i.GetName().Name == "DalmeLio.BackupSync.UI");
            if (backupSyncAssembly is not null)
            {
                ResourceLoader.LoadAssemblyResources(backupSyncAssembly);
            }

            var settings = SettingsProvider.Instance.GetSettings<SettingsCommon>();

            // An empty skin name leaves the current skin as it is.
            if (!string.IsNullOrEmpty(settings.Skin))
            {
                AppSkin.Current.ChangeSkin(settings.Skin);
            }

            var localizationService = new DalmeLio.Core.Localization.LocalizationService();

            localizationService.SetLanguage(settings.Language);

            Loc.Set(localizationService);

            NeatLoc.Set(new LocalizationProviderAdapter(localizationService));
        }
        catch (Exception exception)
        {
            // Failures are logged and rethrown, so a failed initialization still stops startup.
            ErrorLogger.WriteErrorLog("Failed to initialize required resources", exception);

            throw;
        }
    }

    protected static void ShowMainWindow(BrowseVerb browseVerb)
    {
        Global.IsMainMode = true;
        Global.LaunchVerb = browseVerb;

        var newWindow = new TabbedWindow()
        {
            UseLayoutRounding = true,
            SnapsToDevicePixels = true,
        };
        var window = newWindow;

        System.Windows.Application.Current.MainWindow = window;

        window.Init((NeatView.ViewModels.TabbedWindowViewModel) new MainWindowViewModel(browseVerb, window));

        if (browseVerb.StartMinimized)
        {
            window.WindowState = System.Windows.WindowState.Minimized;
        }

        window.Show();
        window.Activate();

        // On a minimized start the window is shown and activated once, then hidden and taken off
        // the taskbar. It becomes the main window without being visible.
        if (browseVerb.StartMinimized)
        {
            window.Visibility = System.Windows.Visibility.Hidden;
            window.ShowInTaskbar = false;
            window.Hide();
        }
    }

    private static void OnSquirrelInstall()
    {
        // Exceptions from the no-op actions or from creating the shortcut are swallowed; the
        // finally block still shuts down.
        try
        {
            NoOpActions.RunNoOp();

            using (var updateManager = new UpdateManager(string.Empty))
            {
                updateManager.CreateShortcutForThisExe();
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            ShutdownApplication();
        }
    }

    private static void OnSquirrelUpdated()
    {
        try
        {
            NoOpActions.RunNoOp();
        }
        catch (Exception)
        {
        }
        finally
        {
            ShutdownApplication();
        }
    }

    private static void OnSquirrelUninstall()
    {
        try
        {
            // Unlike install, no exception is caught here: the application is shut down and the
            // exception then propagates.
            using (var updateManager = new UpdateManager(string.Empty))
            {
                updateManager.RemoveShortcutForThisExe();
            }
        }
        finally
        {
            ShutdownApplication();
        }
    }

    protected static void ShutdownApplication()
    {
        System.Windows.Application.Current.Shutdown();
    }

    protected List<string> LoadStringList(IEnumerable<string> values, string filePath)
    {
        // Returns values when it is non-null and CollectionHelpers.IsAny accepts it. Otherwise it
        // returns the lines of filePath, or an empty list when that file does not exist.
        var list = values?.ToList();

        if (list != null && CollectionHelpers.IsAny(list))
        {
            return list;
        }

        if (!File.Exists(filePath))
        {
            return [];
        }

        return File.ReadAllLines(filePath).ToList();
    }
}
