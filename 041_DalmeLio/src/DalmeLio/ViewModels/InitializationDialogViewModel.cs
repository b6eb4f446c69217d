/*
 * Drives the start-up dialog. On load it builds the dependency container and initializes service
 * modules on a background thread. It then hides the loading indicator and runs the account,
 * QuickShare, license and language checks, and these can show blocking overlay dialogs. The
 * constructor picks the mode: with a main window view model, that window is initialized and the
 * dialog closes after the checks; with a dialog factory, a sub-dialog is built after the checks
 * and shown in this dialog's overlay, lending it its title and icon. LicensingService and
 * SettingsService are filled by BuildUp(this) at the end of InitializeServices, so no check may
 * run before that step.
 */
using App.Views;
using Autofac;
using DalmeLio.BackupSync.ViewModels.Backup;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Core.Services;
using DalmeLio.Features;
using DalmeLio.Models;
using DalmeLio.Models.License;
using DalmeLio.Requests;
using DalmeLio.Services.Implementation;
using NeatView.Misc;
using NeatView.ViewModels;
using Quartz;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Runtime.InteropServices;

namespace DalmeLio.ViewModels;

public class InitializationDialogViewModel : DialogViewModel<InitializationDialogView>
{
    /// <summary>
    /// Set only by the factory constructor; in main-app mode it stays null and is never called.
    /// </summary>
    private readonly Func<DialogViewModel> dialogFunc;
    /// <summary>
    /// Backing field of SubDialog; while it is null, Title and Icon fall back to their defaults.
    /// </summary>
    private DialogViewModel dialog;
    private readonly MainWindowViewModel mainWindowViewModel;
    public ILicensingService LicensingService { get; set; }

    public ISettingsService SettingsService { get; set; }

    public override string Title => dialog?.Title ?? Loc.Get("mw.Title");

    public override object Icon => dialog?.Icon;

    /// <summary>
    /// The start-up flow branches on this derived value, not on IsMainAppMode.
    /// </summary>
    private bool IsMainApp => mainWindowViewModel != null;

    /// <summary>
    /// Whether the content of the dialogs shown during initialization is stretched
    /// </summary>
    public bool StretchSubDialogContent { get; set; }
    /// <summary>
    /// A callback which will be called, when dialog is ready to show
    /// </summary>
    public Action<InitializationDialogView> InitDialogCallback { get; set; }
    /// <summary>
    /// Ensures that any upload account exist at startup
    /// </summary>
    public bool EnsureAnyUploadAccountExist { get; set; }
    /// <summary>
    /// Ensures that any download account exist at startup
    /// </summary>
    public bool EnsureAnyDownloadAccountExist { get; set; }
    /// <summary>
    /// Check, whether QuickShare is configured
    /// </summary>
    public bool CheckQuickShareConfigured { get; set; }

    public bool IsMainAppMode { get; }

    public InitializationDialogViewModel(MainWindowViewModel mainWindowViewModel)
    {
        this.mainWindowViewModel = mainWindowViewModel;
        IsMainAppMode = true;
    }

    public InitializationDialogViewModel(Func<DialogViewModel> dialogFunc) => this.dialogFunc = dialogFunc;

    private DialogViewModel SubDialog
    {
        get => dialog;
        // Title and Icon are both derived from the sub-dialog, so each assignment must notify the
        // view of both.
        set
        {
            dialog = value;
            RaisePropertyChanged(() => Title);
            RaisePropertyChanged(() => Icon);
        }
    }

    public void RaiseInitDialogCallback(InitializationDialogView dlg) => InitDialogCallback?.Invoke(dlg);

    /// <summary>
    /// Touches a UI element, so callers marshal it to the UI thread through GuiUtils.Invoke.
    /// </summary>
    private void HideDialog() => Dialog.loadingIndicator.Visibility = Visibility.Hidden;

    /// <summary>
    /// Do the asynchronous action
    /// </summary>
    protected override async Task OnLoaded()
    {
        try
        {
            // Task.Run keeps the UI thread free while the container is built; an exception thrown
            // there comes back through the await into the catch below.
            await Task.Run(InitializeServices);
        }
        catch (Exception ex)
        {
            // A failed container build is fatal, and the return keeps the remaining start-up flow
            // from running against missing services.
            ErrorReporter.Report(ex, "Cannot start application");
            Application.Current.Shutdown();
            return;
        }

        // The returned task is discarded on purpose; OnLoaded completes while the remaining
        // start-up flow keeps running, and a failure in it is reported and shuts the app down.
        _ = MainWindowDataContextReported();
    }

    private async Task MainWindowDataContextReported()
    {
        try
        {
            await MainWindowDataContext();
        }
        catch (Exception ex)
        {
            ErrorReporter.Report(ex, "Cannot start application");
            Application.Current.Shutdown();
        }
    }

    /// <summary>
    /// Started only from CheckLicense, in main-app mode with a valid license, and not awaited; it
    /// re-checks the license 5000 ms later.
    /// </summary>
    private async Task DelayedLicenseCheck()
    {
        const int licenseCheckDelayMs = 5000;
        await Task.Delay(licenseCheckDelayMs);
        await LicensingService.Check();
    }

    private async Task MainWindowDataContext()
    {
        // The indicator is hidden before any overlay dialog from the checks can appear.
        GuiUtils.Invoke(HideDialog, true);

        if (IsMainApp)
        {
            mainWindowViewModel.InitMainWindow(this);
            // The dimmed root grid stays behind the overlay dialogs that EnsureAccounts may show.
            Dialog.rootGrid.Opacity = 0.5;
            await EnsureAccounts();
            await CloseDialog(true);
        }
        else
        {
            await EnsureAccounts();
            // The sub-dialog is created only after EnsureAccounts has finished.
            SubDialog = dialogFunc();
            await Dialog.dialogOverlay.ShowDialog(SubDialog, true);
            await CloseDialog(true);
        }
    }

    private async Task InitializeServices()
    {
        Type[] types =
        [
            typeof(BackupBrowserItemVm),
            typeof(RequestsServiceModule),
            typeof(FeaturesAssemblyMarker)
        ];
        // Order matters: assemblies are registered first, then the accounts provider and the
        // modules are set up, and BuildUp(this) comes last so the injected services exist before
        // it runs.
        ContainerService.AddCoreAssemblyPrefix("DalmeLio.");
        ContainerService.Initialize(["DalmeLio", "DalmeLio.Core", "DalmeLio.BackupSync"]);
        AccountsProvider.SetProvider(ContainerExtensions.BuildUp(new AccountsService()));
        await ContainerService.GetContainer().Resolve<IModulesLifetimeService>().InitializeServices();
        ErrorMessageDialogViewModel.ErrorMessageService = ContainerExtensions.BuildUp(new ErrorMessageService());
        ContainerExtensions.BuildUp(this);
    }

    private async Task CheckLicense()
    {
        try
        {
            // A free license skips every license dialog.
            if (LicensingService.IsFree())
                return;

            LicenseInfo linfo = await LicensingService.GetInfo();
            // No license info leads to the license dialog; an expired trial leads to the
            // trial-expired dialog.
            if (linfo == null)
            {
                LicenseDialogViewModel license = ContainerExtensions.BuildUp(new LicenseDialogViewModel());
                await Dialog.dialogOverlay.ShowDialog(new TitledDialogViewModel(license), StretchSubDialogContent);
            }
            else if (linfo.IsTrial && linfo.IsExpired)
            {
                TrialExpiredDialogViewModel trial = ContainerExtensions.BuildUp(new TrialExpiredDialogViewModel());
                await Dialog.dialogOverlay.ShowDialog(new TitledDialogViewModel(trial), StretchSubDialogContent);
            }
            else
            {
                // Fire-and-forget: the returned task is not awaited, so start-up continues at
                // once.
                if (IsMainApp)
                    Task.Run(DelayedLicenseCheck);
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Checks run in order: accounts, QuickShare, license, and language only in main-app mode.
    /// </summary>
    private async Task EnsureAccounts()
    {
        if (EnsureAnyDownloadAccountExist || EnsureAnyUploadAccountExist)
            await ShowSettingsForMissingAccounts();
        if (CheckQuickShareConfigured)
            await ShowSettingsForQuickShareIfNotSet();

        await CheckLicense();

        if (IsMainApp)
            await SetupLanguage();
    }

    /// <summary>
    /// Ensures that any download / upload account exist, and if not, informs the user and shuts the application down
    /// </summary>
    private async Task ShowSettingsForMissingAccounts()
    {
        if (EnsureAnyDownloadAccountExist || EnsureAnyUploadAccountExist)
        {
            ServiceAccountType[] accTypes = null;
            // Upload-only demand accepts General or Upload accounts; any other combination accepts
            // all four types.
            if (EnsureAnyUploadAccountExist && !EnsureAnyDownloadAccountExist)
                accTypes = [ServiceAccountType.GeneralAccount, ServiceAccountType.UploadAccount];
            else if (EnsureAnyDownloadAccountExist || EnsureAnyUploadAccountExist)
                accTypes = [ServiceAccountType.GeneralAccount, ServiceAccountType.UploadAccount, ServiceAccountType.StoreAccount, ServiceAccountType.DownloadAccount];
            if (accTypes != null)
            {
                bool found = false;
                // The || short-circuits, so once a match is found the remaining types are not
                // queried. Because the predicate also accepts GeneralAccount, any general account
                // satisfies every type. Example: upload required, only a StoreAccount exists → not
                // found; download required, same account → found.
                foreach (var accType in accTypes)
                    found = found || AccountsProvider.Instance.Accounts.Any(acc => (acc.AccountType == accType) || acc.AccountType == ServiceAccountType.GeneralAccount);

                // No usable account: the user is told with the localized message and the
                // application shuts down.
                if (!found)
                {
                    var textMsg = new TextMessageDialogViewModel(Loc.Get("msg.noAcc"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    await Dialog.dialogOverlay.ShowDialog(textMsg, StretchSubDialogContent);
                    Application.Current.Shutdown();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Checks, whether the QuickShare storage is set, if not, uses the first suitable account or informs the user and shuts the application down
    /// </summary>
    private async Task ShowSettingsForQuickShareIfNotSet()
    {
        var settingsShare = SettingsService.GetSettings<SettingsShare>();
        // The stored QuickShare storage id is looked up first; if no account has that id, the
        // first Upload or General account is chosen and its id is written back to the settings
        // object (null when none qualifies).
        var acc = AccountsProvider.Instance.Accounts.FirstOrDefault(x => x.ID == settingsShare.QuickShareStorageId);
        if (acc == null)
        {
            acc = AccountsProvider.Instance.Accounts.FirstOrDefault(
                x => x.AccountType == ServiceAccountType.UploadAccount || x.AccountType == ServiceAccountType.GeneralAccount);
            settingsShare.QuickShareStorageId = acc?.ID;
        }

        // Still no account after the fallback: the user is told, and the application shuts down.
        if (acc == null)
        {
            var textMsg = new TextMessageDialogViewModel(Loc.Get("msg.noQsAccounts"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            await Dialog.dialogOverlay.ShowDialog(textMsg, StretchSubDialogContent);
            Application.Current.Shutdown();
            return;
        }
    }

    private async Task SetupLanguage()
    {
        // The settings service is resolved straight from the container here rather than through
        // the injected property.
        SettingsCommon settingsCommon = ContainerService.GetContainer().Resolve<ISettingsService>().GetSettings<SettingsCommon>();
        try
        {
            // IsInitialized limits language detection and the OS notice to a run where it is still
            // unset.
            if (settingsCommon.IsInitialized)
                return;

            // detect OS language
            string language = Loc.DetectOsLanguage();
            // if found an language which we support, use it
            if (language != null)
            {
                settingsCommon.Language = language;
                Loc.Current.SetLanguage(language);
            }

            // detect windows 10+ and show request for new windows version
            if (OsVersionInfo.IsWindow10OrLater() == false)
                await Dialog.dialogOverlay.ShowDialog(DialogsUtil.Information(Loc.Get("welcome.win10req")), StretchSubDialogContent);

            // Set only after all steps succeed; an exception skips this line and is only logged,
            // leaving the flag unset.
            settingsCommon.IsInitialized = true;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError("Cannot autodetect language / other settings", ex);
        }
    }
}
