/*
 * Settings page for popup notifications. Its two toggles write straight through to the
 * SettingsPopupNotifications object and notify the view. A command sends a sample notification
 * through the injected PopupNotificationService so the user can see the result. Logger and
 * PopupNotificationService are set as properties, so both must be assigned before the test command
 * runs.
 */
using System;
using System.Linq.Expressions;
using DalmeLio.ViewModels.Settings.Dialogs;
using DalmeLio.Core.Models.Settings;
using Microsoft.Extensions.Logging;
using Notifications.Wpf;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using NeatView.Controls;
using NeatView.Misc;
using System.Windows.Input;
using Views;

namespace DalmeLio.ViewModels.Settings;

internal sealed class PopupNotificationsVm : DalmeLio.Dialogs.ViewModels.SettingsPageDialogViewModel<PopupNotificationsView, SettingsPopupNotifications>
{
    public ILogger<PopupNotificationsVm> Logger { get; set; }
    public IPopupNotificationService PopupNotificationService { get; set; }

    public bool SoundForPopupNotificationsEnabled
    {
        get => Settings.SoundForPopupNotificationsEnabled;
        set
        {
            Settings.SoundForPopupNotificationsEnabled = value;
            RaisePropertyChanged(() => SoundForPopupNotificationsEnabled);
        }
    }

    public bool PopupNotificationsShowInApp
    {
        get => Settings.PopupNotificationsShowInApp;
        set
        {
            Settings.PopupNotificationsShowInApp = value;
            RaisePropertyChanged(() => PopupNotificationsShowInApp);
        }
    }

    public ICommand SendTestNotificationCommand => new DelegateCommand(Test);

    public override object Icon => FlatIcon.Get("bell.big");

    public override string Title =>
        Loc.Get("Settings_PopupNotifications_Title");

    /// <summary>
    /// This handler is async void for the command, so the catch is the only place its failures are
    /// observed. They are logged and not shown to the user.
    /// </summary>
    private async void Test()
    {
        try
        {
            await PopupNotificationService.ShowAsync(
                Notification.Create(Loc.Get("Notifications_Test_Title"),
                    Loc.Get("Notifications_Test_Content"),
                    NotificationType.Information, null, false, "test", true));
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Test notification failed");
        }
    }
}
