/*
 * One page of the folder-notification wizard settings. It edits the watched events, the delivery
 * channel, the email recipient and the alert cooldown on a shared FolderNotificationItemVm. The
 * editing properties read from and write to Vm directly. The event checkboxes map to flags in one
 * bit mask, and the channel radio buttons map to one enum value. The event, channel and email
 * setters rerun RefreshErrors, which rebuilds Errors, and IsValid is true only while Errors is
 * empty.
 */
using NeatView.Controls;
using NeatView.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DalmeLio.BackupSync.Views.FolderNotifications;
using DalmeLio.Models.FolderNotification;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications.Wizard.Settings
{
    internal class FolderNotificationEventsSettingsDialogVm : AccordionPageDialogViewModel<FolderNotificationEventsSettingsDialog>
    {
        /// <summary>
        /// Starts empty, so IsValid reads true until RefreshErrors first runs.
        /// </summary>
        public ObservableCollection<UiMessage> Errors { get; } = [];

        public FolderNotificationEventsSettingsDialogVm(FolderNotificationItemVm vm)
        {
            Vm = vm;
            Tooltip = "Choose which folder changes trigger an alert, how you are notified, and how often.";
        }

        public FolderNotificationItemVm Vm { get; }
        public override string Title => "Events & Alerts";
        public override object Icon => FlatIcon.Get("ProgressAlertIcon");
        public override bool IsValid => !Errors.Any();

        public bool NotifyOnItemAdded
        {
            get => Vm.WatchedEvents.HasFlag(FolderNotificationEventType.ItemAdded);
            set => SetEvent(FolderNotificationEventType.ItemAdded, value);
        }

        public bool NotifyOnItemRemoved
        {
            get => Vm.WatchedEvents.HasFlag(FolderNotificationEventType.ItemRemoved);
            set => SetEvent(FolderNotificationEventType.ItemRemoved, value);
        }

        public bool NotifyOnItemModified
        {
            get => Vm.WatchedEvents.HasFlag(FolderNotificationEventType.ItemModified);
            set => SetEvent(FolderNotificationEventType.ItemModified, value);
        }

        /// <summary>
        /// Sets or clears a single flag and leaves the others unchanged. For example, clearing
        /// ItemAdded from ItemAdded|ItemModified leaves ItemModified. All three checkbox properties
        /// are raised because they all read the same mask.
        /// </summary>
        private void SetEvent(FolderNotificationEventType type, bool enabled)
        {
            Vm.WatchedEvents = enabled
                ? Vm.WatchedEvents | type
                : Vm.WatchedEvents & ~type;
            RefreshErrors();
            RaisePropertyChanged(nameof(NotifyOnItemAdded));
            RaisePropertyChanged(nameof(NotifyOnItemRemoved));
            RaisePropertyChanged(nameof(NotifyOnItemModified));
        }

        public bool IsInAppChannel
        {
            get => Vm.Channel == FolderNotificationChannelType.InApp;
            // Setting false does nothing. A radio button that unchecks itself leaves the channel
            // as it is; only the newly checked button calls SetChannel.
            set { if (value) SetChannel(FolderNotificationChannelType.InApp); }
        }

        public bool IsEmailChannel
        {
            get => Vm.Channel == FolderNotificationChannelType.Email;
            set { if (value) SetChannel(FolderNotificationChannelType.Email); }
        }

        public bool IsTelegramChannel
        {
            get => Vm.Channel == FolderNotificationChannelType.Telegram;
            set { if (value) SetChannel(FolderNotificationChannelType.Telegram); }
        }

        /// <summary>
        /// All three channel properties are raised so the button that was selected before shows as
        /// unchecked.
        /// </summary>
        private void SetChannel(FolderNotificationChannelType channel)
        {
            Vm.Channel = channel;
            RefreshErrors();
            RaisePropertyChanged(nameof(IsInAppChannel));
            RaisePropertyChanged(nameof(IsEmailChannel));
            RaisePropertyChanged(nameof(IsTelegramChannel));
        }

        public string EmailRecipient
        {
            get => Vm.EmailRecipient;
            set
            {
                Vm.EmailRecipient = value;
                RefreshErrors();
                RaisePropertyChanged(nameof(EmailRecipient));
            }
        }

        public int AlertCooldownMinutes
        {
            get => Vm.AlertCooldownMinutes;
            // The cooldown is stored as given, with no range check and no error refresh.
            set
            {
                Vm.AlertCooldownMinutes = value;
                RaisePropertyChanged(nameof(AlertCooldownMinutes));
            }
        }

        /// <summary>
        /// The email rule applies only while the Email channel is selected. Switching to InApp or
        /// Telegram therefore clears an invalid-recipient error on the next refresh.
        /// </summary>
        public override bool RefreshErrors()
        {
            Errors.Clear();

            if (Vm.WatchedEvents == FolderNotificationEventType.None)
                Errors.Add(UiMessage.AsError("Please select at least one event to be notified about."));

            if (Vm.Channel == FolderNotificationChannelType.Email && !IsValidEmail(Vm.EmailRecipient))
                Errors.Add(UiMessage.AsError("Please enter a valid recipient email address."));

            return Errors.Count == 0;
        }

        private static bool IsValidEmail(string value)
        {
            return !string.IsNullOrWhiteSpace(value)
                && value.Contains("@")
                && value.IndexOf('@') > 0
                && value.IndexOf('@') < value.Length - 1;
        }
    }
}
