/*
 * Runs the start-up routine as a scheduled job. Server configuration is fetched and awaited first;
 * auto-update, registry setup and temp cleanup are then started on the thread pool without
 * waiting, and after five seconds the update check starts the same way.
 */
using System.Threading.Tasks;
using Autofac;
using Quartz;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using DalmeLio.Models;
using DalmeLio.Services;

internal sealed class StartupJob : BaseScheduledJob<DefaultScheduledJobParameters>
{
    private readonly IPopupNotificationService _popupNotificationService;
    private readonly IUpdateService _iUpdateService;
    private readonly DalmeLio.Core.Base.ISettingsService _settingsService;
    private readonly DalmeLio.Core.Base.IAppInfoService _appInfoService;
    private readonly ITempStorage _tempStorage;
    private readonly ILicensingService _licensingService;

    public StartupJob(
        IPopupNotificationService popupNotificationService,
        IUpdateService iUpdateService,
        DalmeLio.Core.Base.ISettingsService settingsService,
        DalmeLio.Core.Base.IAppInfoService appInfoService,
        ITempStorage tempStorage,
        ILicensingService licensingService)
    {
        _popupNotificationService = popupNotificationService;
        _iUpdateService = iUpdateService;
        _settingsService = settingsService;
        _appInfoService = appInfoService;
        _tempStorage = tempStorage;
        _licensingService = licensingService;
    }

    protected override async Task Execute(DefaultScheduledJobParameters args, IJobExecutionContext context)
    {
        await ReadServerConfiguration();

        // Not awaited, so these three run concurrently and Execute continues at once, with no
        // fixed order among them.
        Task.Run(() => AutoUpdate());
        Task.Run(() => SetupRegistryRoutines());
        Task.Run(() => ClearTemp());

        // The delay counts from when the tasks above were started, not from when they finish.
        await Task.Delay(5000);

        Task.Run(() => _iUpdateService.CheckForUpdates());
    }

    private void SetupRegistryRoutines()
    {
        try
        {
            if (!Global.IsTestMode)
            {
                var settings = _settingsService.GetSettings<SettingsCommon>();
                ShellAssociations.SetRegistered(settings.ShowInOpenWith);
                ShellAssociations.SetProtocolRegistered(settings.OpenServerLinks);
                CliPathRegistrar.AddCliToPathIfEnabled();
            }
        }
        catch (System.Exception ex)
        {
            ErrorLogger.WriteErrorLog("SetupRegistryRoutines", ex);
        }
    }

    private async Task AutoUpdate()
    {
        try
        {
            // Development and portable installs never reach the update step.
            if (PathScanner.IsDevelopmentPath())
                return;

            if (PathScanner.IsPortableInstall())
                return;

            // Applied only on a first launch of a 64-bit OS with no registry entry, so a first
            // launch on a 32-bit OS skips it.
            if (_appInfoService.IsFirstLaunch && System.Environment.Is64BitOperatingSystem)
            {
                if (UpdateHelper.IsRegisteredInRegistry())
                    return;

                UpdateHelper.ApplyUpdate();
            }
        }
        catch (System.Exception)
        {
        }

        // All work above is synchronous; this only gives the async method something to await.
        await Task.CompletedTask;
    }

    private async Task ReadServerConfiguration()
    {
        try
        {
            bool isFirstLaunch = _appInfoService.IsFirstLaunch;
            // A base URL ending in '/' still yields one slash before api, and the bool is
            // formatted as True or False.
            string url = $"{ServiceEndpoints.BaseUrl.TrimEnd('/')}/api/config?firstLaunch={isFirstLaunch}";

            var httpClient = new RalroRel.HttpClient(url, "GET");

            await httpClient.GetResponseAsync(true);
            // If the request or parsing throws, SetInstance is not called.
            DalmeLio.Core.Models.ServerConfiguration.SetInstance(DalmeLio.Core.Misc.CommonHelper.ParseJsonObject<DalmeLio.Core.Models.ServerConfiguration>(httpClient.ResponseText));
            httpClient = null;
        }
        catch (System.Exception)
        {
        }
    }

    private void ClearTemp()
    {
        // Execute does not await this, so any exception stays on its task.
        _tempStorage.Cleanup();
    }
}
