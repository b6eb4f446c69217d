/*
 * Scheduled Quartz job that runs four steps in order: it fetches the server configuration, cleans
 * temporary storage, waits five seconds and then checks for updates. The configuration request
 * tells the server whether this is the first launch, and the parsed reply becomes the shared
 * ServerConfiguration instance. Errors while fetching the configuration are suppressed, so the
 * later steps still run.
 */
using System.Threading.Tasks;

using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;

using Quartz;

internal sealed class UpdateCheckJob : BaseScheduledJob<DefaultJobParameters>
{
    private readonly IAsyncHandler _asyncHandler;
    private readonly DalmeLio.Services.IUpdateService _updateService;
    private readonly DalmeLio.Core.Base.ISettingsService _settingsService;
    private readonly DalmeLio.Core.Base.IAppInfoService _appInfoService;
    private readonly DalmeLio.Core.Services.ITempStorage _tempStorage;
    private readonly DalmeLio.Core.Services.ILicensingService _licensingService;

    public UpdateCheckJob(
        IAsyncHandler asyncHandler,
        DalmeLio.Services.IUpdateService updateService,
        DalmeLio.Core.Base.ISettingsService settingsService,
        DalmeLio.Core.Base.IAppInfoService appInfoService,
        DalmeLio.Core.Services.ITempStorage tempStorage,
        DalmeLio.Core.Services.ILicensingService licensingService)
    {
        _asyncHandler = asyncHandler;
        _updateService = updateService;
        _settingsService = settingsService;
        _appInfoService = appInfoService;
        _tempStorage = tempStorage;
        _licensingService = licensingService;
    }

    protected override async Task Execute(DefaultJobParameters jobData, IJobExecutionContext context)
    {
        // This step catches its own errors, so a network or parse failure never stops the cleanup
        // or the update check.
        await GetServerConfigurations();
        // Cleanup and the update check each run on a thread-pool thread.
        await Task.Run(ClearTempFolder);
        await Task.Delay(5000);
        await Task.Run(_updateService.CheckForUpdates);
    }

    private async Task GetServerConfigurations()
    {
        try
        {
            bool firstLaunch = _appInfoService.IsFirstLaunch;
            // A bool formats as True or False, so a first launch gives first=True in the query.
            string url = $"api/v2/app?first={firstLaunch}&kitbackup=1";

            var client = new RalroRel.HttpClient(url, "config.backupkit.example");
            await client.GetResponseAsync(true);

            // The shared configuration is replaced only if the request and the parse do not throw.
            // Otherwise the previous instance stays.
            ServerConfiguration.SetInstance(CommonHelper.ParseJsonObject<ServerConfiguration>(client.ResponseText));
            await Task.CompletedTask;
        }
        catch
        {
            // Suppress network or parsing errors — not critical.
        }
    }

    private void ClearTempFolder()
    {
        _tempStorage.Cleanup();
    }
}
