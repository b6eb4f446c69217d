/*
 * Shows a notification toast through the WPF dispatcher, either in-app or as a notify-icon
 * notification depending on the popup settings, with optional sounds for the notify-icon form.
 * Failures are logged with Serilog and not thrown to the caller.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Models.Settings;
using NeatView.Misc;
using Notifications.Wpf;
using Serilog;
using System.Windows;

internal sealed class PopupNotificationHandler : IPopupNotificationService
{
    private readonly ISettingsService _settingsService;

    public PopupNotificationHandler(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public async Task ShowAsync(Notification popupNotification)
    {
        try
        {
            var settings = _settingsService.GetSettings<SettingsPopupNotifications>();
            await ShowNotification(popupNotification,
                settings.SoundForPopupNotificationsEnabled
            ).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error while showing a notification toast");
        }
    }

    private Task ShowNotification(Notification popupNotification, bool soundEnabled)
    {
        var app = Application.Current;
        // Without a running WPF application there is no dispatcher, so nothing is shown.
        if (app == null)
            return Task.CompletedTask;
        var notificationManager = new NotificationManager(app.Dispatcher);

        var showInAppNotification = _settingsService.GetSettings<SettingsPopupNotifications>().PopupNotificationsShowInApp;
        // Persistent notifications get a ten-day expiration; all others pass null.
        var expirationTime = popupNotification.IsPersistent() ? TimeSpan.FromDays(10) : (TimeSpan?)null;

        GuiUtils.Invoke(() =>
        {
            // The in-app form appears only while the window is not active and plays no sound.
            if (showInAppNotification)
            {
                notificationManager.Show(
                    popupNotification.Title, popupNotification.GetMessage(),
                    expirationTime: expirationTime,
                    onClick: null,
                    showOnlyIfWindowIsNotActive: true,
                    type: NotificationType.Information);
            }
            else
            {
                // Sounds depend on the setting read in ShowAsync; closing plays the expire sound,
                // same as expiring.
                Action OnShow = () => { if (soundEnabled) DalmelioSounds.OnPopupNotificationShow(); };
                Action OnExpire = () => { if (soundEnabled) DalmelioSounds.OnPopupNotificationExpire(); };
                notificationManager.ShowNotifyIconNotification(
                    popupNotification.Title, popupNotification.GetMessage(),
                    expirationTime: expirationTime,
                    onClick: null,
                    onShow: () => OnShow(),
                    onExpire: () => OnExpire(),
                    onClose: () => OnExpire(),
                    NotifyIcon: "pack://application:,,,/Resources/images/DalmeLio.ico",
                    type: NotificationType.Information);
            }
        }, true);

        // The task is already complete on return; nothing here awaits the toast being shown or
        // closed.
        return Task.CompletedTask;
    }
}
