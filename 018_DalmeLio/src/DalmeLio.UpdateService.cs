/*
 * Checks a Squirrel release feed for a newer build and applies it, reporting availability,
 * progress and completion as messages through the trigger service. Each check or update creates
 * its own UpdateManager, which is recorded in a static list shared by all instances and is removed
 * and disposed in a finally block. A release counts as new only when releases are pending and the
 * feed's future version is higher than the entry assembly's version. The feed address depends on
 * the debug stage-builds setting and on process bitness.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using DalmeLio.Models;
using DalmeLio.Services;
using NuGet;
using Serilog;
using Squirrel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

public sealed class UpdateService : IUpdateService
{
    public UpdateService(ITriggerService triggerService, ILogger logger, ISettingsService settingsService)
    {
        _triggerService = triggerService;
        _logger = logger;
        _settingsService = settingsService;
    }

    private readonly ITriggerService _triggerService;
    private readonly ILogger _logger;
    private readonly ISettingsService _settingsService;

    private bool _isUpdateInProgress;
    private bool _isNewVersionApplied;
    private int _progress;
    private string? _newUpdateVersion;

    public bool IsUpdateInProgress => _isUpdateInProgress;

    private void SetIsUpdateInProgress(bool value)
    {
        _isUpdateInProgress = value;
    }

    public bool IsNewVersionApplied
    {
        get => _isNewVersionApplied;
        private set => _isNewVersionApplied = value;
    }

    public int Progress => _progress;
    
    private void SetProgress(int value)
    {
        _progress = value;
    }

    public string? NewUpdateVersion => _newUpdateVersion;

    private void SetNewVersion(string? value)
    {
        _newUpdateVersion = value;
    }

    private SemanticVersion GetVersion()
    {
        var version = Assembly.GetEntryAssembly()!.GetName().Version!;
        return new SemanticVersion(version.Major, version.Minor, version.Build, string.Empty);
    }

    /// <summary>
    /// The list is static and locked because any instance may add or remove managers concurrently.
    /// </summary>
    private static readonly List<UpdateManager> _updateManagersOwned = new();

    private static UpdateManager GetTrackedUpdateManager(string updateUrl)
    {
        var updateManager = new UpdateManager(updateUrl);
        lock (_updateManagersOwned)
        {
            _updateManagersOwned.Add(updateManager);
        }
        return updateManager;
    }

    private static void DisposeTrackedUpdateManager(UpdateManager updateManager)
    {
        lock (_updateManagersOwned)
        {
            _updateManagersOwned.Remove(updateManager);
        }
        updateManager.Dispose();
    }


    public async Task CheckForUpdates()
    {
        // The first check is delayed by five seconds after the call.
        await Task.Delay(5000);

        var mgr = GetTrackedUpdateManager(GetUpdateUrl());
        try
        {
            var info = await mgr.CheckForUpdate(false, null);
            if (info != null && info.ReleasesToApply != null && info.ReleasesToApply.Any() && info.FutureReleaseEntry.Version > GetVersion())
            {
                SetNewVersion($"{info.FutureReleaseEntry.Version}");
                await _triggerService.Push(new UpdateAvailableMessage(NewUpdateVersion!));
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to check for update");
            // The exception is rethrown after logging, so callers still see the failure. The
            // finally block disposes the manager either way.
            throw;
        }
        finally
        {
            DisposeTrackedUpdateManager(mgr);
        }
    }

    public async Task Update()
    {
        // The flag is set before any work and cleared in finally, so it returns to false even when
        // the check or the apply throws.
        SetIsUpdateInProgress(true);

        var mgr = GetTrackedUpdateManager(GetUpdateUrl());
        try
        {
            var info = await mgr.CheckForUpdate(false, null);
            if (info != null && info.ReleasesToApply != null && info.ReleasesToApply.Any() && info.FutureReleaseEntry.Version > GetVersion())
            {
                // Progress percentages arrive through UpdateManager_ProgressChanged while the
                // update runs.
                await mgr.UpdateApp(UpdateManager_ProgressChanged);
                // The flag is set only after UpdateApp completes. When no newer release is found,
                // both the flag and the notification are skipped.
                IsNewVersionApplied = true;
                await _triggerService.Push(new ActivityNotification());
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to perform update");
            throw;
        }
        finally
        {
            DisposeTrackedUpdateManager(mgr);
            SetIsUpdateInProgress(false);
        }
    }


    private string GetUpdateUrl()
    {
        var stageSuffix = "";

        // With stage builds allowed, the feed folder name gains the "Stage-" suffix. A 32-bit
        // process then adds an "x86/" subfolder, giving a path ending in "DalmeLioStage-/x86/".
        if (_settingsService.GetSettings<SettingsDebug>().AllowStageBuilds)
        {
            stageSuffix = "Stage-";
        }

        var updateSource = $"https://dist.ralrevio-sd.com/patterns-ftp/DalmeLio{stageSuffix}/";
        if (!Environment.Is64BitProcess)
        {
            updateSource += $"x86/";
        }

        return updateSource;
    }

    /// <summary>
    /// Stores the percentage and pushes it as a RefreshNotification count. Because the method is
    /// async void, UpdateApp cannot await the push.
    /// </summary>
    private async void UpdateManager_ProgressChanged(int progress)
    {
        SetProgress(progress);
        var notification = new RefreshNotification();
        notification.SetCount(progress);
        await _triggerService.Push(notification);
    }
}
