/*
 * Reacts to two notifications by posting bell notifications through ITriggerService. For
 * UpdateAvailableMessage it reads AutoUpdates from SettingsCommon, builds text naming the new
 * version, and calls IUpdateService.Update only when auto-updates are on. ActivityNotification
 * posts a fixed localized message.
 */
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models.Notifications;
using DalmeLio.Core.Services;
using DalmeLio.Models;
using DalmeLio.Models.Notifications;
using DalmeLio.Requests.Extensions;
using MediatR;

namespace DalmeLio.Services.Handlers
{
	public class UpdateNotificationHandlers : INotificationHandler<UpdateAvailableMessage>,
		INotificationHandler<ActivityNotification>
	{
		readonly ISettingsService _settingsService;
		readonly IUpdateService _updateService;
		readonly ITriggerService _triggerService;

		public UpdateNotificationHandlers(ISettingsService settingsService,
			IUpdateService updateService, ITriggerService triggerService) {
			_settingsService = settingsService;
			_updateService = updateService;
			_triggerService = triggerService;
		}

		public Task Handle(UpdateAvailableMessage notification, CancellationToken cancellationToken) {
			var settings = _settingsService.GetSettings<SettingsCommon>();
			var autoUpdates = settings.AutoUpdates;
			// When AutoUpdates is false, the manual-download hint is appended to the version text.
			// When it is true, the hint is empty and Update is called after the bell is sent.
			var substr = Loc.Get(Loc.Common.NewerVersionFormattableString, notification.Version.ToString()) +
			             (!autoUpdates ? Loc.Get(Loc.Common.DownloadAndUpdateManually) : string.Empty);
			_triggerService.SendBellNotification(NotificationType.Info,
				Loc.Get(Loc.Common.NewVersionAvailable),
				substr);

			if (autoUpdates) {
				_updateService.Update();
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// Builds the message only from localized constant strings; nothing is read from the
		/// notification.
		/// </summary>
		public Task Handle(ActivityNotification notification, CancellationToken cancellationToken) {
			_triggerService.SendBellNotification(NotificationType.Info,
				Loc.Get(Loc.Common.UpdateAvailable),
				Loc.Get(Loc.Common.NewAppVersionProceedToApply));
			return Task.CompletedTask;
		}
	}
}
