using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using Autofac;

using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Core.Extensions;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Dialogs.ViewModels.License;
using DalmeLio.ViewModels.AppLock;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Security;
using DalmeLio.Models;
using NeatView.Misc;
using NeatView.ViewModels;
using ContainerExtensions = DalmeLio.Core.Misc.ContainerExtensions;


namespace DalmeLio.ViewModels
{
    public class InitializationDialogViewModel : DialogViewModel<global::Views.InitializationDialog>
    {
        private readonly Func<DialogViewModel> dialogFunc;
        private DialogViewModel dialogViewModel;
        private readonly MainWindowViewModel mainWindowViewModel;
        private ILicensingService licensingService;
        private ISettingsService settingsService;
        private bool stretchSubDialogContent;
        private Action<global::Views.InitializationDialog> initDialogCallback;

        private bool ensureAnyUploadAccountExist;
        private bool ensureAnyDownloadAccountExist;
        private bool checkQuickShareConfigured;
        private readonly bool isMainAppMode;

        /// <summary>
        /// Initializing the application itself, two dialogues, InitializationDialog and the application's MainWindow
        /// </summary>
        public InitializationDialogViewModel(MainWindowViewModel mainWindowViewModel)
        {
            this.mainWindowViewModel = mainWindowViewModel;
            isMainAppMode = true;
        }

        /// <summary>
        /// Use InitializationDialog to initialize any other dialog, without the main application window opening
        /// </summary>
        public InitializationDialogViewModel(Func<DialogViewModel> dialogFunc)
        {
            this.dialogFunc = dialogFunc;
        }

        public ILicensingService LicensingService
        {
            get => licensingService;
            set => licensingService = value;
        }

        public ISettingsService SettingsService
        {
            get => settingsService;
            set => settingsService = value;
        }

        public override string Title => DialogViewModel?.Title ?? Loc.Get("InitializationDialog");

        public override object Icon => DialogViewModel?.Icon;

        /// <summary>
        /// Заполняется в случае если используется app мод
        /// </summary>
        private bool HasMainWindow => mainWindowViewModel != null;

        public bool StretchSubDialogContent
        {
            get => stretchSubDialogContent;
            set => stretchSubDialogContent = value;
        }

        /// <summary>
        /// If you use InitDialog to perform tasks before opening the application window,
        /// you can set this delegate to get the value of the initialized dialog
        /// </summary>
        public Action<global::Views.InitializationDialog> InitDialogCallback
        {
            get => initDialogCallback;
            set => initDialogCallback = value;
        }

        public bool EnsureAnyUploadAccountExist
        {
            get => ensureAnyUploadAccountExist;
            set => ensureAnyUploadAccountExist = value;
        }

        public bool EnsureAnyDownloadAccountExist
        {
            get => ensureAnyDownloadAccountExist;
            set => ensureAnyDownloadAccountExist = value;
        }

        /// <summary>
        ///  Check that quick share account is set
        /// </summary>
        public bool CheckQuickShareConfigured
        {
            get => checkQuickShareConfigured;
            set => checkQuickShareConfigured = value;
        }

        public bool IsMainAppMode => isMainAppMode;

        #region DialogViewModel

        /// <summary>
        /// Used as a title and a Icon when using this instead of MainWindow
        /// </summary>
        private DialogViewModel DialogViewModel => dialogViewModel;

        private void SetDialogViewModel(DialogViewModel a)
        {
            dialogViewModel = a;
            //Always only a Title and Icon (for now)
            RaisePropertyChanged(() => Title);
            RaisePropertyChanged(() => Icon);
        }

        #endregion

        /// <summary>
        /// Initializing all services and components
        /// </summary>
        protected override async Task OnLoaded()
        {
            // Unlocking comes first so the vault is open before services and accounts are built,
            // and the per-account password prompts are avoided.
            await OpenUnlockAppDialog();

            try
            {
                // Runs off the UI thread, so InitializeServices must not touch dialog visuals; any
                // failure here is reported and shuts the app down before OpenDialogs is started.
                await Task.Run(InitializeServices);
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex, "InitializationDialogViewModel.OnLoaded:");
                Application.Current.Shutdown();
                return;
            }
            // Fire-and-forget: OnLoaded returns without waiting for the dialog sequence; failures
            // inside OpenDialogs are reported and shut the app down.
            _ = OpenDialogsReported();
        }

        private async Task OpenDialogsReported()
        {
            try
            {
                await OpenDialogs();
            }
            catch (Exception ex)
            {
                ErrorReporter.Report(ex, "InitializationDialogViewModel.OpenDialogs:");
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// License verification after a short delay
        /// </summary>
        private async Task DelayedLicenseCheck()
        {
            // Delay of 5000 ms is 5 seconds after the main window path has been released.
            await Task.Delay(5000);
            await LicensingService.Check();
        }

        /// <summary>
        /// We initialize generally necessary components
        /// </summary>
        private async Task InitializeServices()
        {
            // The array is discarded; referencing these types only forces their assemblies to load
            // before ContainerService scans the named modules.
            _ = new[]
            {
                typeof(DalmeLio.BackupSync.ViewModels.Backup.BackupBrowserItemVm),
                typeof(DalmeLio.Requests.RequestsServiceModule),
                typeof(DalmeLio.Features.FeaturesAssemblyMarker)
            };

            // The assemblies referenced above (and the program's own, which holds the Features) are
            // registered from the AppDomain; the plug-in modules (the BackupSync engine) are loaded
            // from the Modules folder next to the executable.
            ContainerService.Initialize(
                System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Modules")
            );

            // AccountsProvider: app layer injects services at startup
            AccountsProvider.SetProvider(ContainerExtensions.BuildUp(new DalmeLio.Services.Implementation.AccountsService()));

            // All external component initialization delegated to the lifetime service
            await ContainerService.GetContainer()
                .Resolve<IModulesLifetimeService>()
                .InitializeServices();

            // Built after the lifetime service has initialized modules, so the error message
            // service receives its injected dependencies.
            ErrorMessageDialogViewModel.ErrorMessageService = ContainerExtensions.BuildUp(new ErrorMessageService());

            // Inject services into this view model
            ContainerExtensions.BuildUp(this);
        }

        /// <summary>
        /// Checking GUI components
        /// </summary>
        private async Task InitializeUi()
        {
            // Language detection and the OS notice run only once; IsInitialized is set only when
            // both steps finish without an exception, so a failure retries on the next start.
            var settingsCommon = ContainerService.GetContainer().Resolve<ISettingsService>().GetSettings<SettingsCommon>();
            if (!settingsCommon.IsInitialized)
            {
                try
                {
                    var lang = Loc.DetectOsLanguage();
                    // A null result keeps the language already stored in settings.
                    if (lang != null)
                    {
                        settingsCommon.Language = lang;
                        Loc.Current.SetLanguage(lang);
                    }
                    if (!OsVersionInfo.IsWindow10OrLater())
                    {
                        await Dialog.Overlay.ShowDialog(DialogsUtil.Information(Loc.Get("WindowsXp")), StretchSubDialogContent);
                    }
                    settingsCommon.IsInitialized = true;
                }
                catch (Exception e)
                {
                    ErrorLogger.WriteErrorLog("Error init ui components", e);
                }
            }
        }

        private void HideContentHost()
        {
            Dialog.ContentHost.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Initializing dialogs
        /// </summary>
        private async Task OpenDialogs()
        {
            // Content is hidden on the UI thread because OpenDialogs may continue on a different
            // context.
            GuiUtils.Invoke(HideContentHost, true);

            if (HasMainWindow)
            {
                // Main app mode: the main window is prepared, the dialog is dimmed, and the checks
                // run; the result of EnableDialogs is ignored because a failed check has already
                // called Shutdown.
                mainWindowViewModel.InitMainWindow(this);
                Dialog.RootGrid.Opacity = 0.5;
                // Cef is started with the language from settings, before InitializeUi can change
                // it on first run.
                CefBootstrap.Start(SettingsService.GetSettings<SettingsCommon>().Language);
                await EnableDialogs();
                await CloseDialog(true);
                return;
            }

            // Dialog mode: the requested dialog is only created when every check passed.
            if (!await EnableDialogs())
                return;

            // Setting the view model also refreshes Title and Icon from it.
            SetDialogViewModel(dialogFunc());
            await Dialog.Overlay.ShowDialog(DialogViewModel, true);
            await CloseDialog(true);
        }

        /// <summary>
        /// Open dialog with the password to unlock if it is highly encrypted and not unlocked
        /// This should be done before other dialogs, because those dialogs can use FtpItem with Account and those Accounts it would open dialog with password for each account
        /// </summary>
        private async Task OpenUnlockAppDialog()
        {
            // The content host is collapsed only while the unlock overlay is shown and is restored
            // afterwards.
            if (AppVault.IsLocked)
            {
                Dialog.ContentHost.Visibility = Visibility.Collapsed;
                await Dialog.Overlay.ShowDialog(new UnlockAppDialogViewModel(allowReset: true), true);
                Dialog.ContentHost.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// End Activities performed before the application's main window appears
        /// </summary>
        /// <returns></returns>
        private async Task<bool> EnableDialogs()
        {
            // The trial flag must be set before ShowLicenseInfoDialog, which calls
            // TryAutoStartTrial.
            ShowFirstLaunchDialog();

            // The checks run in order and stop at the first failure; a failing check has already
            // started shutdown.
            if ((EnsureAnyDownloadAccountExist || EnsureAnyUploadAccountExist) && !await CheckMissedAccounts())
                return false;

            if (CheckQuickShareConfigured && !await CheckSharingQuickShareAccount())
                return false;

            // InitializeUi runs only in main app mode and after all licence dialogs have closed.
            await ShowLicenseInfoDialog();

            if (HasMainWindow)
                await InitializeUi();

            return true;
        }

        /// <summary>
        /// Mark auto-start trial intent on first launch.
        /// </summary>
        private void ShowFirstLaunchDialog()
        {
            try
            {
                // A missing or unresolvable service is treated as "not first launch".
                var appInfoService = DalmeLio.Core.Base.ContainerService.GetContainer().Resolve<DalmeLio.Core.Base.IAppInfoService>();
                if (appInfoService?.IsFirstLaunch == true)
                {
                    var settings = SettingsService.GetSettings<SettingsLicense>();
                    settings.TrialAutoStartPending = true;
                }
            }
            catch (Exception)
            {
                // App info service may not be available — not critical
            }
        }

        /// <summary>
        /// installing the default account
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CheckSharingQuickShareAccount()
        {
            // Preference order: the stored quick-share target, then the first upload or general
            // account; the chosen ID is saved, or null when none exists.
            if (CheckQuickShareConfigured)
            {
                var shareSettings = SettingsService.GetSettings<SettingsShare>();
                var account = AccountsProvider.Instance.Accounts.FirstOrDefault(a => a.ID == shareSettings.QuickShareStorageId);
                if (account == null)
                {
                    account = AccountsProvider.Instance.Accounts.FirstOrDefault(a => a.AccountType == ServiceAccountType.UploadAccount || a.AccountType == ServiceAccountType.GeneralAccount);
                    shareSettings.QuickShareStorageId = account?.ID;
                }

                // No usable quick-share target means the app exits after the message.
                if (account == null)
                {
                    var errorMessage = new TextMessageDialogViewModel(Loc.Get("ConfigureSystemAccountNameForQuickShare"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    await Dialog.Overlay.ShowDialog(errorMessage, StretchSubDialogContent);

                    // Without accounts, exit application programmatically
                    System.Windows.Application.Current.Shutdown();
                    return false;
                }
            }

            return true;
        }

        private async Task<bool> CheckMissedAccounts()
        {
            if (EnsureAnyDownloadAccountExist || EnsureAnyUploadAccountExist)
            {
                // Either flag selects the same set of storage types, so upload and download checks
                // are not distinguished.
                ServiceAccountType[] accountTypes = null;
                if (EnsureAnyDownloadAccountExist || EnsureAnyUploadAccountExist)
                {
                    accountTypes = new[] { ServiceAccountType.Ftp, ServiceAccountType.Bucket, ServiceAccountType.FlashDiskDevice, ServiceAccountType.SimpleStorage };
                }

                if (accountTypes != null)
                {
                    var checkPassed = false;
                    // Passes when at least one account of any listed type exists; once true it
                    // stays true.
                    foreach (var accountType in accountTypes)
                    {
                        checkPassed = checkPassed || AccountsProvider.Instance.Accounts.Any(a => a.AccountType == accountType);
                    }

                    if (!checkPassed)
                    {
                        var errorMessage = new TextMessageDialogViewModel(Loc.Get("ConfigureSomeAccountsBeforeQuickSharing"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        await Dialog.Overlay.ShowDialog(errorMessage, StretchSubDialogContent);

                        // Without accounts, exit application programmatically
                        System.Windows.Application.Current.Shutdown();
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Here you can initialize any dialog before the main application window opens
        /// </summary>
        public void RaiseInitDialogCallback(global::Views.InitializationDialog dlg)
        {
            // Does nothing when no callback is assigned.
            if (InitDialogCallback != null)
                InitDialogCallback(dlg);
        }

        /// <summary>
        /// Show license info dialog at startup based on license settings
        /// </summary>
        private async Task ShowLicenseInfoDialog()
        {
            try
            {
                // The trial is auto-started before the free check, so a pending trial from first
                // launch can change the licence state shown below.
                await LicensingService.TryAutoStartTrial();
                if (LicensingService.IsFree())
                    return;

                var info = await LicensingService.GetInfo();
                // A null info means no licence is present, so the initial activation dialog is
                // shown and no background check is scheduled.
                if (info == null)
                {
                    // Initial activation — no license found
                    var dialog = ContainerExtensions.BuildUp(new InitialActivationDialogViewModel());
                    await Dialog.Overlay.ShowDialog(
                        new NeatView.ViewModels.TitledDialogViewModel(dialog, hasProgress: false),
                        StretchSubDialogContent);
                    return;
                }

                // An expired trial shows its dialog and skips the delayed check; an active licence
                // in main app mode is checked again later in the background.
                if (info.IsTrial && info.IsExpired)
                {
                    var dialog = ContainerExtensions.BuildUp(new TrialExpiredDialogViewModel());
                    await Dialog.Overlay.ShowDialog(
                        new NeatView.ViewModels.TitledDialogViewModel(dialog, hasProgress: false),
                        StretchSubDialogContent);
                }
                else if (HasMainWindow)
                {
                    // Fire-and-forget check five seconds later, so startup does not wait for it.
                    _ = Task.Run(DelayedLicenseCheck);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
