/*
 * Checks for and applies application updates through Squirrel, using a URL built from string-table
 * parts, the stage-build debug setting and the process bitness. CheckForUpdates waits five
 * seconds, then records any newer version and pushes a version notification. Update applies the
 * release, forwards progress as value notifications and pushes an empty notification when done.
 * Each call creates its own UpdateManager, registers it in a shared static list under a lock, and
 * unregisters and disposes it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using DalmeLio.Models;
using DalmeLio.Services;

public sealed class UpdateService : IUpdateService
{
	private readonly Serilog.ILogger _logger;
	private readonly ITriggerService _triggerService;

	private readonly ISettingsService _settingsService;

	/// <summary>
	/// The list is shared by all instances, and every access locks on the list itself because calls
	/// may overlap.
	/// </summary>
	private static readonly List<Squirrel.UpdateManager> UpdateManagers = [];

	/// <summary>
	/// True only while Update runs, and the finally block resets it even when the update throws.
	/// </summary>
	private bool _isUpdateInProgress;

	private bool _isNewVersionApplied;

	private int _progress;

	private string _newUpdateVersion;

	public bool IsUpdateInProgress => _isUpdateInProgress;

	private void SetIsUpdateInProgress(bool value)
	{
		_isUpdateInProgress = value;
	}

	public bool IsNewVersionApplied
	{
		get
		{
			return _isNewVersionApplied;
		}
		private set
		{
			_isNewVersionApplied = value;
		}
	}

	public int Progress => _progress;

	private void SetProgress(int value)
	{
		_progress = value;
	}

	public string NewUpdateVersion => _newUpdateVersion;

	private void SetNewUpdateVersion(string value)
	{
		_newUpdateVersion = value;
	}

	public UpdateService(
        ITriggerService triggerService, 
        Serilog.ILogger logger,
        ISettingsService settingsService)
	{
		_triggerService = triggerService;
		_logger = logger;
		_settingsService = settingsService;
	}

	private NuGet.SemanticVersion GetCurrentVersion()
    {
        var version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
        return new NuGet.SemanticVersion(version.Major, version.Minor, version.Build, string.Empty);
    }

	private static Squirrel.UpdateManager GetUpdateManager(string updateUrl)
	{
		var updateManager = new Squirrel.UpdateManager(updateUrl);
		lock (UpdateManagers)
		{
			UpdateManagers.Add(updateManager);
		}

		return updateManager;
	}

	private static void DisposeUpdateManager(Squirrel.UpdateManager updateManager)
	{
		lock (UpdateManagers)
		{
			UpdateManagers.Remove(updateManager);
		}

		updateManager.Dispose();
	}

	public async Task CheckForUpdates()
	{
		await System.Threading.Tasks.Task.Delay(5_000);
		
		var updateManager = GetUpdateManager(GetUpdateUrl());
		try
		{
			var updateInfo = await updateManager.CheckForUpdate(false);
			// Requires a non-null result whose ReleasesToApply exists and has at least one entry.
			if (updateInfo is { ReleasesToApply: { } releases } && CollectionHelpers.Any(releases))
			{
				var updateVersion = updateInfo.FutureReleaseEntry.Version;
				// The comparison is strict: if the future release is 2.4.1 and the running build
				// is also 2.4.1, nothing is stored or pushed.
				if (updateVersion > GetCurrentVersion())
				{
					SetNewUpdateVersion(updateVersion.ToString());
					await _triggerService.Push(new AppVersionNotification(NewUpdateVersion));
				}
			}
		}
		catch (Exception e)
		{
			_logger.Error(e, StringTable.Lookup(807471276));
			// Rethrown after logging so callers see the failure, and the finally block still
			// disposes the manager.
			throw;
		}
		finally
		{
			DisposeUpdateManager(updateManager);
		}
	}

	public async Task Update()
	{
		SetIsUpdateInProgress(true);
		var updateManager = GetUpdateManager(GetUpdateUrl());
		try
		{
			var updateInfo = await updateManager.CheckForUpdate();
			if (updateInfo is { ReleasesToApply: { } releases } && CollectionHelpers.Any(releases) && updateInfo.FutureReleaseEntry.Version > GetCurrentVersion())
			{
				await updateManager.UpdateApp(ReportProgress);
				IsNewVersionApplied = true;
				await _triggerService.Push(new EmptyNotification());
			}
		}
		catch (Exception e)
		{
			_logger.Error(e, StringTable.Lookup(807471247));
			throw;
		}
		finally
		{
			DisposeUpdateManager(updateManager);
			SetIsUpdateInProgress(false);
		}
	}

	private string GetUpdateUrl()
	{
		var channel = StringTable.Lookup(807471339);
		if (_settingsService.GetSettings<SettingsDebug>().AllowStageBuilds)
		{
			channel = StringTable.Lookup(807471354);
		}
		// The URL is prefix plus channel plus suffix, and 32-bit processes get one more segment
		// appended.
		var updateUrl = StringTable.Lookup(807471302) + channel + StringTable.Lookup(807474650);
		if (!Environment.Is64BitProcess)
		{
			updateUrl += StringTable.Lookup(807476736);
		}

		return updateUrl;
	}

	/// <summary>
	/// Stores the percentage before pushing it, so Progress is current even while the notification
	/// is still pending.
	/// </summary>
	private async void ReportProgress(int value)
	{
		SetProgress(value);
		var notification = new ValueNotification();
		notification.SetValue(value);
		await _triggerService.Push(notification);
	}
}
