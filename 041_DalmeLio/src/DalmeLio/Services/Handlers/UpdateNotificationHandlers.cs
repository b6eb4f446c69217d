/*
 * Reacts to update-check outcomes. A new version triggers a bell notification and, if the user
 * enabled automatic updates, starts the update. An empty result posts a bell saying no updates are
 * available.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using DalmeLio.Models.Notifications;
using DalmeLio.Requests.Extensions;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;

namespace DalmeLio.Services.Handlers
{
    public class UpdateNotificationHandlers : INotificationHandler<AppVersionNotification>,
        INotificationHandler<EmptyNotification>
    {
        private readonly ISettingsService _settingsService;
        private readonly IUpdateService _updateService;
        private readonly ITriggerService _triggerService;

        public UpdateNotificationHandlers(ISettingsService settingsService, IUpdateService updateService, ITriggerService triggerService)
        {
            _settingsService = settingsService;
            _updateService = updateService;
            _triggerService = triggerService;
        }

        public Task Handle(AppVersionNotification notification, CancellationToken cancellationToken)
        {
            // Reads the setting on every notification, so toggling it applies to the next version
            // found.
            var autoUpdates = _settingsService.GetSettings<Models.SettingsCommon>().AutoUpdates;

            // Example: with AutoUpdates false, the text is the localized "AutoUpdateMessage" for
            // the version followed by "SubscribeToAutoUpdateMessage". With it true, the second
            // part is empty.
            var messageText = Loc.Get("AutoUpdateMessage", notification.Version) +
                              (!autoUpdates ? Loc.Get("SubscribeToAutoUpdateMessage") : string.Empty);
            _triggerService.SendBellNotification(Models.Notifications.NotificationType.Info, Loc.Get("AutoUpdateCaption"), messageText);

            // The bell is posted before the update starts, so the user sees the message either
            // way.
            if (autoUpdates)
                _updateService.Update();

            return Task.CompletedTask;
        }

        /// <summary>
        /// An EmptyNotification is taken here to mean a check found nothing new.
        /// </summary>
        public Task Handle(EmptyNotification notification, CancellationToken cancellationToken)
        {
            _triggerService.SendBellNotification(Models.Notifications.NotificationType.Info, Loc.Get("CheckingForUpdatesCaption"),
                Loc.Get("NoUpdatesAvailable"));

            return Task.CompletedTask;
        }
    }
}
