/*
 * Telegram settings page backed by a SettingsTelegram object. The user enters a bot API key.
 * Connecting calls getUpdates to find the sender id of the first message sent to the bot, then
 * getMe to fill in the bot's first name and username. "Connected" only means that a user id is
 * stored. Changing the key clears that id, so the user has to connect again. The test command
 * sends through NotificationService and is enabled only while connected. Both commands show a busy
 * dialog, close it, then show a result message.
 */
using DalmeLio.Core.Base;
using System;
using System.Linq;
using System.Windows.Input;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Telegram;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Requests.Services;
using DalmeLio.Requests.Handlers.Notifications;
using Microsoft.Extensions.Logging;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using RalroRel;
using Views;

// ReSharper disable ArrangeTypeModifiers

namespace DalmeLio.ViewModels.Settings
{
    sealed class TelegramSettingsVm : SettingsPageDialogViewModel<TelegramSettingsView, DalmeLio.Core.Models.Settings.SettingsTelegram>
    {
        public override object Icon => FlatIcon.Get("\uE720");

        public override string Title => "Telegram";

        /// <summary>
        /// Nothing here checks that the stored key still works; a non-empty id is enough.
        /// </summary>
        public bool IsTelegramConnected => !string.IsNullOrEmpty(Settings.UserId);

        public string TelegramConnectionStatus => !IsTelegramConnected
            ? Loc.Get("Connect")
            : Loc.Get("Disconnect");

        public string TelegramApiKey
        {
            get => Settings.ApiKey;
            // The stored user id was found with the old key, so it is cleared. The dependent
            // properties are then raised so the button text goes back to Connect.
            set
            {
                Settings.ApiKey = value;
                Settings.UserId = null;

                RaisePropertyChanged(() => TelegramApiKey);
                RaisePropertyChanged(() => TelegramConnectionStatus);
                RaisePropertyChanged(() => IsTelegramConnected);
            }
        }

        public string FirstName
        {
            get => Settings.FirstName;
            // The setter is private, so only the connect flow writes these values into Settings.
            private set
            {
                Settings.FirstName = value;
                RaisePropertyChanged(() => FirstName);
            }
        }

        public string UserName
        {
            get => Settings.UserName;
            private set
            {
                Settings.UserName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        /// <summary>
        /// Assigned from outside; the test command calls it.
        /// </summary>
        public INotificationRequestService NotificationService { get; set; }

        public ILogger<TelegramSettingsVm> Logger { get; set; }

        /// <summary>
        /// The getter builds a new DelegateCommand on every read.
        /// </summary>
        public ICommand TelegramConnectionCommand => new DelegateCommand(async () =>
        {
            var busyDialog = new BusyDialogViewModel();
            // This is not awaited, so the requests run while the busy dialog is on screen.
            // Awaiting here would block until the dialog closed.
            Dialog.SubDialog.ShowDialog(busyDialog);

            try
            {
                var response = new HttpClient($"{TelegramEndpoint.BaseUrl}/bot{TelegramApiKey}/getUpdates");
                await response.GetResponseAsync();

                var result = CommonHelper.ParseJsonObject<GetUpdatesResponse>(response.ResponseText);
                // The id comes from the first update that carries a message. If nobody has
                // messaged the bot yet, the id is null and the throw below sends the flow to the
                // error path.
                Settings.UserId = result.Result.FirstOrDefault(x => x.Message != null)?.Message?.From?.Id.ToString();

                if (string.IsNullOrEmpty(Settings.UserId))
                    throw new Exception("Invalid Telegram API key received from Telegram response");

                response = new HttpClient($"{TelegramEndpoint.BaseUrl}/bot{TelegramApiKey}/getMe");
                await response.GetResponseAsync();
                var meResponse = CommonHelper.ParseJsonObject<GetMeResponse>(response.ResponseText);
                FirstName = meResponse.Result.FirstName;
                // A username of "my_bot" is stored as "@my_bot".
                UserName = "@" + meResponse.Result.UserName;

                // UserId was written straight to Settings, bypassing any setter, so the derived
                // properties have to be raised here.
                RaisePropertyChanged(() => TelegramConnectionStatus);
                RaisePropertyChanged(() => IsTelegramConnected);

                await busyDialog.Close();

                await Dialog.SubDialog.ShowDialog(new TextMessageDialogViewModel(Loc.Get("Connected"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information));
            }
            catch (Exception)
            {
                await busyDialog.Close();

                await Dialog.SubDialog.ShowDialog(new TextMessageDialogViewModel(Loc.Get("CheckIntNConT"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error));
            }
        }, TelegramConnectionCommand_CanExecute);

        public ICommand SendTestNotificationCommand => new DelegateCommand(async () =>
        {
            var busyDialog = new BusyDialogViewModel();
            Dialog.SubDialog.ShowDialog(busyDialog);

            try
            {
                await NotificationService.SendTestTelegramNotification();

                await busyDialog.Close();

                await Dialog.SubDialog.ShowDialog(DialogsUtil.Information(Loc.Get("TestNotiSentPostYourProgApp")));
            }
            catch (Exception)
            {
                await busyDialog.Close();

                await Dialog.SubDialog.ShowDialog(DialogsUtil.Error(Loc.Get("ConnProbWithOpStState")));
            }
        }, SendTestNotificationCommand_CanExecute);

        /// <summary>
        /// Only checks that a key is present, not that it has a valid format.
        /// </summary>
        private bool TelegramConnectionCommand_CanExecute()
        {
            return !string.IsNullOrEmpty(TelegramApiKey);
        }

        private bool SendTestNotificationCommand_CanExecute()
        {
            return IsTelegramConnected;
        }
    }
}
