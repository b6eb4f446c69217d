/*
 * Manages this machine's license state. Server calls for trial, activation, extension and
 * deactivation post the device id to licensing endpoints through SendAsync. On success they copy
 * the returned public key, license key and license content into the object returned by
 * GetSettings<SettingsLicense>(). GetInfo and GetTier reload the stored content and verify its
 * signature against the stored public key, treating a missing or unverifiable license as no
 * license or the Free tier; IsTrialUsed, MeetsTier and CanUse build on GetTier. Switching to the
 * free plan removes accounts that FreePlan does not keep, then clears the license and sets IsFree.
 * Successful trial, activation, extension and free-plan paths push a LicenseActivatedNotification.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Models;
using DalmeLio.Models.License;
using DalmeLio.Models.ScheduledTransfer;
using DalmeLio.Requests.Notifications;
using DalmeLio.Requests.Services;
using RalroRel;
using Serilog;
using Standard.Licensing;

namespace DalmeLio.Services.Licensing;

public sealed partial class LicensingService : ILicensingService
{
	private readonly ISettingsService _settingsService;
	private readonly ITriggerService _triggerService;
	private readonly ILogger _logger;

	public LicensingService(
		ISettingsService settingsService,
		ITriggerService triggerService,
		ILogger logger)
	{
		_settingsService = settingsService;
		_triggerService = triggerService;
		_logger = logger;
	}

	/// <summary>
	/// Starts a trial license for this machine.
	/// </summary>
	public async Task ActivateTrial()
	{
		var requestModel = new StartTrialRequest
		{
			MachineId = global::DalmeLio.Core.Base.DeviceId.Get()
		};

		// Every server call here is built the same way: the endpoint path is appended to the
		// server URL, the credentials come from Constants, and the request model is sent as the
		// JSON body.
		var request = new HttpClient(
			Constants.ServerUrl() + "/licensing/start-trial",
			Constants.ServerUsername(),
			requestModel.ToJsonString(),
			Constants.ServerPassword());

		try
		{
			// SendAsync turns an HTTP error whose body parses as a RequestError into a
			// WebApiException, and the catch below reads that exception's Code.
			await SendAsync(request);
			var response = request.ResponseText.ParseJsonObject<StartTrialResponse>();
			var settings = _settingsService.GetSettings<SettingsLicense>();
			settings.PublicKey = response.PublicKey;
			settings.LicenseKey = response.LicenseKey;
			settings.LicenseContent = response.LicenseContent;
			// TrialUsedAt is stamped before the expiry check, so a trial that comes back already
			// expired still counts as used for IsTrialUsed.
			settings.TrialUsedAt = DateTime.Now;

			// GetInfo reads back the license just stored, so expiry is judged from the signed
			// content's Expiration date rather than from the response fields.
			var info = await GetInfo();
			// This UiException is raised inside the try, so the catch below logs and rethrows it,
			// and no activation notification is pushed.
			if (info.IsExpired)
				throw new UiException("Free trial has expired.");

			await _triggerService.Push(new LicenseActivatedNotification());
		}
		catch (Exception ex)
		{
			var message = ex.GetMsg();
			// Server says this machine already had a trial — mark the local flag.
			if (ex is WebApiException webEx && webEx.Code == 1001)
			{
				_settingsService.GetSettings<SettingsLicense>().TrialUsedAt = DateTime.Now;
			}
			_logger.Error(ex, "Failed to activate trial {DeviceId}", global::DalmeLio.Core.Base.DeviceId.Get());
			// A bare throw keeps the original exception type, which TryAutoStartTrial depends on
			// to recognise the trial-used code.
			throw;
		}
	}

	/// <summary>
	/// Starts a trial once if one is pending. The pending flag is cleared
	/// when the trial starts, when a license is already present, or when
	/// the server reports that the trial was already used.
	/// </summary>
	public async Task TryAutoStartTrial()
	{
		try
		{
			var settings = _settingsService.GetSettings<SettingsLicense>();
			if (!settings.TrialAutoStartPending)
				return;

			// A stored license of any kind leaves nothing to auto-start, so the pending flag is
			// cleared without contacting the server.
			if (!string.IsNullOrEmpty(settings.LicenseContent))
			{
				settings.TrialAutoStartPending = false;
				return;
			}

			await ActivateTrial();
			// This line runs only if ActivateTrial did not throw. On any other failure the flag
			// stays set, so a later call tries again.
			settings.TrialAutoStartPending = false;
		}
		catch (Exception ex)
		{
			if (IsTrialUsed(ex))
			{
				_settingsService.GetSettings<SettingsLicense>().TrialAutoStartPending = false;
			}

			// Every exception from the try is logged and swallowed here, so callers of this method
			// never see a failure.
			_logger.Error(ex, "Auto trial could not be created for machine {DeviceId}", global::DalmeLio.Core.Base.DeviceId.Get());
		}
	}

	/// <summary>
	/// Matches a WebApiException carrying server error code 1001, the same code ActivateTrial
	/// treats as an already-used trial.
	/// </summary>
	private static bool IsTrialUsed(Exception ex)
	{
		return ex is WebApiException { Code: 1001 };
	}

	public bool IsTrialUsed()
	{
		// GetTier reloads and verifies the license, so a trial license with a bad signature counts
		// here only if TrialUsedAt is set.
		var settings = _settingsService.GetSettings<SettingsLicense>();
		// Covers both the local TrialUsedAt flag and any active
		// trial-tier license.
		return settings.TrialUsedAt.HasValue
			|| GetTier() == LicenseTier.Trial;
	}

	public async Task<bool> CanExtendTrial()
	{
		// TrialExtendedAt is stamped by ConfirmTrialExtension, so after one confirmed extension
		// this returns false without a server call.
		var settings = _settingsService.GetSettings<SettingsLicense>();
		// Only allowed once.
		if (settings.TrialExtendedAt.HasValue)
			return false;

		// Any failure here, whether network, server error or unparsable response, yields false
		// instead of throwing, and so does a null response.
		try
		{
			var requestModel = new StartTrialRequest
			{
				MachineId = global::DalmeLio.Core.Base.DeviceId.Get()
			};

			var request = new HttpClient(
				Constants.ServerUrl() + "/licensing/trial-extension-status",
				Constants.ServerUsername(),
				requestModel.ToJsonString(),
				Constants.ServerPassword());

			await SendAsync(request);
			var response = request.ResponseText.ParseJsonObject<TrialExtensionStatusResponse>();
			return response?.CanExtend ?? false;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Activates a license with the supplied key.
	/// </summary>
	public async Task Activate(string key)
	{
		var requestModel = new ActivateLicenseRequest
		{
			MachineId = global::DalmeLio.Core.Base.DeviceId.Get(),
			Key = key
		};

		var request = new HttpClient(
			Constants.ServerUrl() + "/licensing/activate",
			Constants.ServerUsername(),
			requestModel.ToJsonString(),
			Constants.ServerPassword());

		try
		{
			await SendAsync(request);
			var response = request.ResponseText.ParseJsonObject<ActivateLicenseResponse>();
			var settings = _settingsService.GetSettings<SettingsLicense>();
			settings.PublicKey = response.PublicKey;
			settings.LicenseKey = response.LicenseKey;
			settings.LicenseContent = response.LicenseContent;
			// LastValidatedOnServer is stamped on this activation path; the trial and extension
			// paths leave it as it was.
			settings.LastValidatedOnServer = DateTime.Now;

			await _triggerService.Push(new LicenseActivatedNotification());
		}
		catch (Exception ex)
		{
			var message = ex.GetMsg();
			_logger.Error(ex, "Failed to activate license with device id {DeviceId}", global::DalmeLio.Core.Base.DeviceId.Get());
			throw;
		}
	}

	public async Task DeactivateCurrentLicense()
	{
		var settings = _settingsService.GetSettings<SettingsLicense>();
		var requestModel = new DeactivateLicenseRequest
		{
			MachineId = global::DalmeLio.Core.Base.DeviceId.Get(),
			Key = settings.LicenseKey
		};

		var request = new HttpClient(
			Constants.ServerUrl() + "/licensing/deactivate",
			Constants.ServerUsername(),
			requestModel.ToJsonString(),
			Constants.ServerPassword());

		// The key sent is whatever LicenseKey held when the method started. Local fields are
		// cleared only after the server accepts the request, so a failed call leaves the stored
		// license in place.
		try
		{
			await SendAsync(request);
			var response = request.ResponseText.ParseJsonObject<DeactivateLicenseResponse>();
			settings.LicenseContent = null;
			settings.LicenseKey = null;
			settings.LicenseContent = null;
			settings.LastValidatedOnServer = null;
		}
		catch (Exception ex)
		{
			var message = ex.GetMsg();
			_logger.Error(ex, "Failed to deactivate trial license {DeviceId}", global::DalmeLio.Core.Base.DeviceId.Get());
			throw;
		}
	}

	public async Task Check()
	{

	}

	public Task<LicenseInfo?> GetInfo()
	{
		// All work is synchronous, and results are wrapped with Task.FromResult. Null means there
		// is no usable license: either nothing is stored or the signature fails against the stored
		// public key.
		var settings = _settingsService.GetSettings<SettingsLicense>();
		if (string.IsNullOrEmpty(settings.LicenseContent))
		{
			return Task.FromResult<LicenseInfo?>(null);
		}

		var license = License.Load(settings.LicenseContent);
		if (!HasValidSignature(license, settings.PublicKey))
		{
			return Task.FromResult<LicenseInfo?>(null);
		}

		var result = new LicenseInfo
		{
			Key = license.Id.ToString(),
		};

		if (license.Type == LicenseType.Trial)
		{
			result.IsTrial = true;
			var remaining = license.Expiration - DateTime.Now;
			// Ceiling rounds partial days up. For example, 2.3 days left gives RemainingDays 3,
			// and 0.5 days gives 1 while IsExpired is still false. At -0.5 days Ceiling yields 0
			// and IsExpired is true.
			result.RemainingDays = (int)Math.Ceiling(remaining.TotalDays);
			result.IsExpired = remaining <= TimeSpan.Zero;
			result.TrialEndsAt = license.Expiration;
			result.IsExtendedTrial = settings.TrialExtendedAt.HasValue;
		}
		else
		{
			// Non-trial licenses carry their details in additional attributes. FREE_UPDATES_UNTIL
			// must parse as exactly yyyyMMdd, otherwise FreeUpdatesUntil keeps its default.
			result.LicensedTo = license.Customer.Email;
			var attrs = license.AdditionalAttributes;
			if (DateTime.TryParseExact(attrs.Get("FREE_UPDATES_UNTIL"), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var freeUntil))
			{
				result.FreeUpdatesUntil = freeUntil;
			}
			// Tier and Type are copied as raw attribute strings, whereas GetTier maps TIER onto
			// the LicenseTier enum.
			result.Tier = attrs.Get("TIER");
			result.Type = attrs.Get("TYPE");
		}

		return Task.FromResult<LicenseInfo?>(result);
	}

	public bool IsFree()
	{
		return _settingsService.GetSettings<SettingsLicense>().IsFree;
	}

	public LicenseTier GetTier()
	{
		var settings = _settingsService.GetSettings<SettingsLicense>();
		// The IsFree flag overrides any stored license, even a valid one.
		if (settings.IsFree)
			return LicenseTier.Free;

		if (string.IsNullOrEmpty(settings.LicenseContent))
			return LicenseTier.Free;

		// A failure while loading or reading the license falls back to Free instead of throwing.
		try
		{
			var license = License.Load(settings.LicenseContent);
			if (!HasValidSignature(license, settings.PublicKey))
				return LicenseTier.Free;

			if (license.Type == LicenseType.Trial)
				return LicenseTier.Trial;

			var tier = license.AdditionalAttributes.Get("TIER");
			// For a validly signed non-trial license, any TIER other than exactly "enterprise"
			// maps to Personal, including a missing value or different casing.
			return tier == "enterprise" ? LicenseTier.Enterprise : LicenseTier.Personal;
		}
		catch
		{
			return LicenseTier.Free;
		}
	}

	private static bool HasValidSignature(License license, string? publicKey)
	{
		// A null or empty key fails outright. Any exception from VerifySignature also counts as
		// invalid, so callers get only a bool.
		if (string.IsNullOrEmpty(publicKey))
			return false;

		try
		{
			return license.VerifySignature(publicKey);
		}
		catch
		{
			return false;
		}
	}

	public bool CanUse(LicenseFeature feature)
	{
		var required = GetRequiredTier(feature);
		return MeetsTier(required);
	}

	public bool MeetsTier(LicenseTier requiredTier)
	{
		var current = GetTier();
		// A Trial meets both Personal and Enterprise requirements, so a trial unlocks every
		// feature. Personal meets Personal but not Enterprise, and Free meets only Free. Any other
		// required value is denied.
		return requiredTier switch
		{
			LicenseTier.Free => true,
			LicenseTier.Personal => current is LicenseTier.Trial or LicenseTier.Personal or LicenseTier.Enterprise,
			LicenseTier.Enterprise => current is LicenseTier.Trial or LicenseTier.Enterprise,
			_ => false
		};
	}

	public LicenseTier GetRequiredTier(LicenseFeature feature)
	{
		// Unlisted features fall to Personal, and no arm returns Free, so a feature that should be
		// Enterprise-only or free needs an explicit arm.
		return feature switch
		{
			// Personal
			LicenseFeature.Core => LicenseTier.Personal,
			LicenseFeature.ShortcutSettingsScreen => LicenseTier.Personal,
			LicenseFeature.Browser => LicenseTier.Personal,
			LicenseFeature.Transfers => LicenseTier.Personal,
			LicenseFeature.Panels => LicenseTier.Personal,
			LicenseFeature.Links => LicenseTier.Personal,
			LicenseFeature.TransferViewer => LicenseTier.Personal,
			LicenseFeature.Beta => LicenseTier.Personal,
			LicenseFeature.MultiPanel => LicenseTier.Personal,
			LicenseFeature.Bookmarks => LicenseTier.Personal,
			LicenseFeature.Notifications => LicenseTier.Personal,
			LicenseFeature.Statistics => LicenseTier.Personal,
			LicenseFeature.Tasks => LicenseTier.Personal,
			LicenseFeature.ScriptSystem => LicenseTier.Personal,
			LicenseFeature.BulkOperationsLargeOverride => LicenseTier.Personal,
			LicenseFeature.CheckNetworkSpeed => LicenseTier.Personal,
			LicenseFeature.Mcp => LicenseTier.Personal,
			LicenseFeature.McpRemote => LicenseTier.Personal,
			// Enterprise
			LicenseFeature.ShortcutSettings => LicenseTier.Enterprise,
			LicenseFeature.Updates => LicenseTier.Enterprise,
			_ => LicenseTier.Personal
		};
	}

	public void Clear()
	{
		// PublicKey, TrialUsedAt and TrialExtendedAt are left as they are, so clearing does not
		// reset trial eligibility or extension state.
		var settings = _settingsService.GetSettings<SettingsLicense>();
		settings.LicenseContent = null;
		settings.LicenseKey = null;
		settings.LicenseContent = null;
		settings.LastValidatedOnServer = null;
		settings.IsFree = false;
	}

	public Task ValidateOnServer()
	{
		return Task.CompletedTask;
	}

	/// <summary>
	/// Asks the server to mail a confirmation code for a trial extension.
	/// Returns how many minutes the code stays valid.
	/// </summary>
	public async Task<int> RequestTrialExtension(string email, bool marketingOptIn)
	{
		var requestModel = new RequestTrialExtensionRequest
		{
			MachineId = global::DalmeLio.Core.Base.DeviceId.Get(),
			Email = email,
			MarketingOptIn = marketingOptIn
		};

		var request = new HttpClient(
			Constants.ServerUrl() + "/licensing/request-trial-extension",
			Constants.ServerUsername(),
			requestModel.ToJsonString(),
			Constants.ServerPassword());

		try
		{
			await SendAsync(request);
			var response = request.ResponseText.ParseJsonObject<RequestTrialExtensionResponse>();
			// A null parsed response gives 0 minutes instead of an exception.
			return response?.ExpiresInMinutes ?? 0;
		}
		catch (Exception ex)
		{
			_logger.Error(ex, "Failed to request trial extension {DeviceId}", global::DalmeLio.Core.Base.DeviceId.Get());
			throw;
		}
	}

	/// <summary>
	/// Confirms the code from the email and stores the extended trial
	/// license. No further extensions are possible once TrialExtendedAt is set.
	/// </summary>
	public async Task ConfirmTrialExtension(string code)
	{
		var requestModel = new ConfirmTrialExtensionRequest
		{
			MachineId = global::DalmeLio.Core.Base.DeviceId.Get(),
			Code = code
		};

		var request = new HttpClient(
			Constants.ServerUrl() + "/licensing/confirm-trial-extension",
			Constants.ServerUsername(),
			requestModel.ToJsonString(),
			Constants.ServerPassword());

		try
		{
			await SendAsync(request);
			var response = request.ResponseText.ParseJsonObject<ExtendTrialResponse>();

			var settings = _settingsService.GetSettings<SettingsLicense>();
			settings.PublicKey = response.PublicKey;
			settings.LicenseKey = response.LicenseKey;
			settings.LicenseContent = response.LicenseContent;
			// Stamping TrialExtendedAt also makes GetInfo report IsExtendedTrial for trial
			// licenses.
			settings.TrialExtendedAt = DateTime.Now;

			await _triggerService.Push(new LicenseActivatedNotification());
		}
		catch (Exception ex)
		{
			_logger.Error(ex, "Failed to confirm trial extension {DeviceId}", global::DalmeLio.Core.Base.DeviceId.Get());
			throw;
		}
	}

	/// <summary>
	/// Asks the server to expire the current trial and stores the
	/// license it returns.
	/// </summary>
	public async Task ExpireCurrentTrial()
	{
		var requestModel = new StartTrialRequest
		{
			MachineId = global::DalmeLio.Core.Base.DeviceId.Get()
		};

		var request = new HttpClient(
			Constants.ServerUrl() + "/licensing/expire-current-trial",
			Constants.ServerUsername(),
			requestModel.ToJsonString(),
			Constants.ServerPassword());

		// This calls GetResponseAsync directly, so HTTP errors propagate without the RequestError
		// mapping that SendAsync does. No notification is pushed after the license is stored.
		await request.GetResponseAsync(true);
		var response = request.ResponseText.ParseJsonObject<StartTrialResponse>();

		var settings = _settingsService.GetSettings<SettingsLicense>();
		settings.PublicKey = response.PublicKey;
		settings.LicenseKey = response.LicenseKey;
		settings.LicenseContent = response.LicenseContent;
	}

	/// <summary>
	/// Asks the server for an expired license and stores it.
	/// </summary>
	public async Task SetToExpiredLicense()
	{
		var requestModel = new StartTrialRequest
		{
			MachineId = global::DalmeLio.Core.Base.DeviceId.Get()
		};

		var request = new HttpClient(
			Constants.ServerUrl() + "/licensing/set-to-expired-license",
			Constants.ServerUsername(),
			requestModel.ToJsonString(),
			Constants.ServerPassword());

		await request.GetResponseAsync(true);
		var response = request.ResponseText.ParseJsonObject<StartTrialResponse>();

		var settings = _settingsService.GetSettings<SettingsLicense>();
		settings.PublicKey = response.PublicKey;
		settings.LicenseKey = response.LicenseKey;
		settings.LicenseContent = response.LicenseContent;
	}

	/// <summary>
	/// Resets the device's trial record on the server so the device can
	/// start a fresh trial.
	/// </summary>
	public async Task ResetCurrentTrial()
	{
		var requestModel = new StartTrialRequest
		{
			MachineId = global::DalmeLio.Core.Base.DeviceId.Get()
		};

		var request = new HttpClient(
			Constants.ServerUrl() + "/licensing/reset-current-trial",
			Constants.ServerUsername(),
			requestModel.ToJsonString(),
			Constants.ServerPassword());

		// Only the server record changes. Local TrialUsedAt and the stored license stay as they
		// are, so IsTrialUsed can still report true afterwards.
		await request.GetResponseAsync(true);
	}

	public async Task SwitchToFree()
	{
		// Accounts are copied with ToList before any removal, so the list being read is not the
		// provider collection being changed. FreePlan.DefaultKept chooses the survivors, and this
		// overload pushes no profile-removal notifications.
		var accounts = DalmeLio.Core.Base.AccountsProvider.Instance.Accounts.ToList();
		var toRemove = FreePlan.Removed(
			accounts,
			FreePlan.DefaultKept(accounts).Select(a => a.ID));
		RemoveAccounts(toRemove);
		await SetFree();
	}

	public async Task SwitchToFree(IReadOnlyCollection<int> ids)
	{
		// Removal notifications for backups and scheduled transfers go out before any account is
		// removed and before the license is cleared.
		await CleanupDependentProfilesAsync();
		var accounts = DalmeLio.Core.Base.AccountsProvider.Instance.Accounts.ToList();
		RemoveAccounts(FreePlan.Removed(accounts, ids));
		await SetFree();
	}

	private async Task SetFree()
	{
		// Clear resets IsFree to false, so the flag must be set after it; swapping the two lines
		// would leave the free flag off.
		Clear();
		_settingsService.GetSettings<SettingsLicense>().IsFree = true;
		await _triggerService.Push(new LicenseActivatedNotification());
	}

	private async Task SendAsync(HttpClient request)
	{
		try
		{
			await request.GetResponseAsync(true);
		}
		catch (HttpRequestExceptionEx ex)
		{
			// A conversion happens only when the body is non-empty and parses to a non-null
			// RequestError. Parse failures are ignored, and the original exception is rethrown
			// with its stack trace intact.
			if (string.IsNullOrEmpty(ex.Content))
				throw;

			RequestError? error = null;
			try
			{
				error = ex.Content.ParseJsonObject<RequestError>();
			}
			catch
			{
			}

			if (error != null)
				throw new WebApiException(error);

			throw;
		}
	}

	private async Task CleanupDependentProfilesAsync()
	{
		// Services are resolved from the container at call time, and a null GetAll result is
		// treated as empty. Each section has its own try, so a failure loading backups does not
		// stop the scheduled-transfer cleanup.
		var container = ContainerService.GetContainer();

		try
		{
			var backupRequestsService = container.Resolve<IBackupRequestsService>();
			var backups = await backupRequestsService.GetAll() ?? [];
			foreach (var backup in backups)
			{
				await SafeCleanupRunAsync(async () => await _triggerService.Push(new BackupRemovedNotification { Item = backup }), backup.Name);
			}
		}
		catch (Exception ex)
		{
			_logger.Error(ex, "Failed to cleanup backup profiles and backup sync rules after downgrade");
		}

		try
		{
			var scheduledTransferRequestsService = container.Resolve<IScheduledTransferRequestsService>();
			var items = await scheduledTransferRequestsService.GetAll() ?? [];
			foreach (var item in items)
			{
				await SafeCleanupRunAsync(async () => await _triggerService.Push(new ScheduledTransferRemovedNotification { Item = item }), item.Name);
			}
		}
		catch (Exception ex)
		{
			_logger.Error(ex, "Failed to cleanup scheduled transfer profiles after downgrade");
		}
	}

	private void RemoveAccounts(IEnumerable<DalmeLio.Core.Base.AccountBase> accounts)
	{
		// Each removal is isolated: a failing account is logged and the loop continues, so the
		// free plan is still set even if some accounts remain.
		foreach (var account in accounts)
		{
			try
			{
				DalmeLio.Core.Base.AccountsProvider.Instance.RemoveAccount(account);
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Failed to remove free-plan account while switching");
			}
		}
	}

	/// <summary>
	/// Each handler runs in its own try, so one failing notification does not stop the rest;
	/// itemName is used only in the log entry.
	/// </summary>
	private async Task SafeCleanupRunAsync(Func<Task> action, string? itemName)
	{
		try
		{
			await action();
		}
		catch (Exception ex)
		{
			// Keep as error so users can investigate missing notifications or failed handlers.
			_logger.Error(ex, "Cleanup handler failed while processing item: {ItemName}", itemName);
		}
	}
}
