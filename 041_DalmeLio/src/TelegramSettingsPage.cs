/*
 * Settings page for Telegram notifications, backed by the SettingsTelegram model. The user enters
 * a bot API key, and the connect command then queries the Telegram Bot API for a chat user id and
 * the bot's names, storing them in settings. The page counts as connected once a user id is
 * stored, and that enables the test notification command. Each command shows a busy overlay,
 * closes it, and then shows a success or failure message.
 */
using System;
using System.Linq;
using System.Windows;
using App.Views;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Core.Models.Telegram;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Requests.Services;
using Microsoft.Extensions.Logging;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using RalroRel;
using Notification = Notifications.Wpf.Notification;
using System.Windows.Input;

sealed class TelegramSettingsPage: SettingsPageDialogViewModel<OverlayDialogView2, SettingsTelegram>
{
    public INotificationRequestService NotificationService { get; set; }
    public ILogger<TelegramSettingsPage> Logger { get; set; }

    public override object Icon => FlatIcon.Get(FlatIconKeys.GlassesInital);
    public override string Title => LOC.D_SETTINGS_TELEGRAM;
    /// <summary>
    /// Connected means only that a user id is stored; the key itself is not checked here.
    /// </summary>
    public bool IsTelegramConnected => !string.IsNullOrEmpty(Settings.UserId);
    public string TelegramConnectionStatus => IsTelegramConnected ? Loc.Get(LOC.D_SETTINGS_TELEGRAM_CONNECTED) : Loc.Get(LOC.D_SETTINGS_TELEGRAM_DISCONNECTED);
    public string TelegramApiKey
    {
        get { return Settings.ApiKey; }
        set
        {
            Settings.ApiKey = value;
            // Changing the key drops the stored user id, so the page reports disconnected until
            // the connect command runs again.
            Settings.UserId = null;
            RaisePropertyChanged(() => TelegramApiKey);
            RaisePropertyChanged(() => TelegramConnectionStatus);
            RaisePropertyChanged(() => IsTelegramConnected);
        }
    }
    public string FirstName
    {
        get { return Settings.FirstName; }
        private set
        {
            Settings.FirstName = value;
            RaisePropertyChanged(() => FirstName);
        }
    }
    public string UserName
    {
        get { return Settings.UserName; }
        private set
        {
            Settings.UserName = value;
            RaisePropertyChanged(() => UserName);
        }
    }

    /// <summary>
    /// Expression-bodied, so every read builds a new command; it can run only while a key is
    /// entered.
    /// </summary>
    public ICommand TelegramConnectionCommand => new DelegateCommand(async () =>
    {
        var busyVM = new BusyDialogViewModel();
        try
        {
            // Not awaited, so the requests below run while the busy overlay is showing.
            Dialog.DialogOverlay.ShowDialog(busyVM);

            var httpClientGetMe = new HttpClient($"https://api.telegram.org/bot{TelegramApiKey}/getUpdates");
            await httpClientGetMe.GetResponseAsync();
            var getUpdatesResponse = CommonHelper.ParseJsonObject<GetUpdatesResponse>(httpClientGetMe.ResponseText);
            // getUpdates lists messages sent to the bot. The sender id of the first message that
            // has one becomes the user id; if there is none, the command ends in the failure
            // message.
            Settings.UserId = getUpdatesResponse.Result.FirstOrDefault(p => !string.IsNullOrEmpty(p.Message.From.Id.ToString()))?.Message?.From?.Id.ToString();
            if (string.IsNullOrEmpty(Settings.UserId)) throw new Exception(LOC.ERR_API_KEY_INVALID);

            var httpClient = new HttpClient($"https://api.telegram.org/bot{TelegramApiKey}/getMe");
            await httpClient.GetResponseAsync();
            var getMeResponse = CommonHelper.ParseJsonObject<GetMeResponse>(httpClient.ResponseText);
            FirstName = getMeResponse.Result.FirstName;
            // Stored with a leading at sign, e.g. the bot user name mybot becomes @mybot.
            UserName = $"@{getMeResponse.Result.UserName}";
            RaisePropertyChanged(() => TelegramConnectionStatus);
            RaisePropertyChanged(() => IsTelegramConnected);

            await busyVM.Close();

            await Dialog.DialogOverlay.ShowDialog(new TextMessageDialogViewModel(Loc.Get(LOC.D_SETTINGS_TELEGRAM_CONNECTION), MessageBoxButton.OK, MessageBoxImage.Information));
        }
        catch (Exception ex)
        {
            // Any failure, including the missing user id exception, closes the busy overlay before
            // the error message is shown.
            await busyVM.Close();

            await Dialog.DialogOverlay.ShowDialog(new TextMessageDialogViewModel(Loc.Get(LOC.D_SETTINGS_TELEGRAM_TEST_FAILED), MessageBoxButton.OK, MessageBoxImage.Error));
        }
    }, () => !string.IsNullOrEmpty(TelegramApiKey));

    public ICommand SendTestNotificationCommand => new DelegateCommand(async () =>
    {
        var busyVM = new BusyDialogViewModel();
        try
        {
            Dialog.DialogOverlay.ShowDialog(busyVM);

            await NotificationService.SendTestTelegramNotification();

            await busyVM.Close();

            await Dialog.DialogOverlay.ShowDialog(DialogsUtil.Information(Loc.Get(LOC.MSG_ADD_SETTINGS_SENT_TEST_NOTIFICATION)));
        }
        catch (Exception ex)
        {
            await busyVM.Close();

            await Dialog.DialogOverlay.ShowDialog(DialogsUtil.Error(Loc.Get(LOC.MSG_ADD_SETTINGS_SENT_TEST_NOTIFICATION_FAILED)));
        }
    }, () => IsTelegramConnected);
}
