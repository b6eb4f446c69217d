/*
 * Two settings pages over the shared SettingsBackup object: a behaviour page and a notifications
 * page. Each bound property writes its value straight into the settings object and then raises its
 * own change notification. The notifications page also edits popup options held in
 * SettingsPopupNotifications, which it fetches from SettingsService on every access. It offers a
 * command that shows a test popup. On every load and reload it rebuilds three per-outcome rule
 * view models, each given a callback that saves Settings.
 */
using System.Collections.Generic;
using DalmeLio.BackupSync.ViewModels.Backup.Wizard.Settings;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Models.Backup;
using DalmeLio.Models.Transfers;
using Microsoft.Extensions.Logging;
using NeatView.Controls;
using NeatView.Misc;
using System;
using System.Windows;
using System.Windows.Input;
using DalmeLio.Core.Localization;
using DalmeLio.Models.Backup.Interfaces;
using DalmeLio.Models.Transfers.Interfaces;
using DalmeLio.Transfers;
using App.Views;
using Autofac;
using Notifications.Wpf;

namespace DalmeLio.ViewModels.Settings.Backup
{
    /// <summary>
    /// Behaviour page: three flags mapped one-to-one onto SettingsBackup with no extra logic.
    /// </summary>
    public class BackupBehaviorSettingsVm : SettingsPageDialogViewModel<BackupBehaviorSettingsView, SettingsBackup>
    {
        public BackupBehaviorSettingsVm() { }

        public override string Title => Loc.Get("BackupSettingsPage_Behavior");

        public override object Icon => FlatIcon.Get("block-restore");

        /// <summary>
        /// Setters only change the in-memory settings object; none of them saves it.
        /// </summary>
        public bool AutoDeleteInterruptedBackupData
        {
            get => Settings.AutoDeleteInterruptedBackupData;
            set
            {
                Settings.AutoDeleteInterruptedBackupData = value;
                RaisePropertyChanged(() => AutoDeleteInterruptedBackupData);
            }
        }

        public bool SafeRestore
        {
            get => Settings.SafeRestore;
            set
            {
                Settings.SafeRestore = value;
                RaisePropertyChanged(() => SafeRestore);
            }
        }

        public bool ShowWarningAboutScheduledBackupsOnClose
        {
            get => Settings.ShowWarningAboutScheduledBackupsOnClose;
            set
            {
                Settings.ShowWarningAboutScheduledBackupsOnClose = value;
                RaisePropertyChanged(() => ShowWarningAboutScheduledBackupsOnClose);
            }
        }
    }

    public class BackupNotificationsSettingsVm : SettingsPageDialogViewModel<BackupNotificationsView, SettingsBackup>
    {
        public BackupNotificationsSettingsVm() { }

        public override string Title => Loc.Get("BackupSettbingsPage_Notifications");

        public override object Icon => FlatIcon.Get("archive-add");

        public ILogger<BackupNotificationsSettingsVm> Logger { get; set; }

        private NotificationEventRuleVm _failure;
        private NotificationEventRuleVm _completedWithErrors;
        private NotificationEventRuleVm _success;

        /// <summary>
        /// Looked up again on every get and set, so each read or write goes to whatever instance
        /// SettingsService returns at that moment, not to the page's own Settings.
        /// </summary>
        private SettingsPopupNotifications PopupSettings =>
            SettingsService.GetSettings<SettingsPopupNotifications>();

        public bool SoundForPopupNotificationsEnabled
        {
            get => PopupSettings.SoundForPopupNotificationsEnabled;
            set
            {
                PopupSettings.SoundForPopupNotificationsEnabled = value;
                RaisePropertyChanged(() => SoundForPopupNotificationsEnabled);
            }
        }

        public bool PopupNotificationsShowInApp
        {
            get => PopupSettings.PopupNotificationsShowInApp;
            set
            {
                PopupSettings.PopupNotificationsShowInApp = value;
                RaisePropertyChanged(() => PopupNotificationsShowInApp);
            }
        }

        /// <summary>
        /// A new DelegateCommand is built each time the property is read.
        /// </summary>
        public ICommand SendTestNotificationCommand => new DelegateCommand(OnSendTestNotification);

        /// <summary>
        /// This is async void, so nothing can await it; the try/catch around the resolve and the
        /// awaited ShowAsync keeps their exceptions inside this method.
        /// </summary>
        private async void OnSendTestNotification()
        {
            try
            {
                // IPopupNotificationService is resolved from the container at click time, not injected, so a
                // missing registration surfaces here and is only logged.
                var handler = ContainerService.GetContainer().Resolve<IPopupNotificationService>();
                await handler.ShowAsync(Notification.Create(
                    Loc.Get("BackupSettingsPage_TestNotificationTitle"),
                    Loc.Get("BackupSettingsPage_TestNotificationMessage"),
                    NotificationType.Information,
                    null,
                    false,
                    "TestNotification",
                    true
                ));
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to dispatch test notification");
            }
        }

        /// <summary>
        /// The three rule properties have private setters and are assigned only in BuildEventVms,
        /// which replaces them as a set.
        /// </summary>
        public NotificationEventRuleVm Failure
        {
            get => _failure;
            private set { _failure = value; RaisePropertyChanged(() => Failure); }
        }

        public NotificationEventRuleVm CompletedWithErrors
        {
            get => _completedWithErrors;
            private set { _completedWithErrors = value; RaisePropertyChanged(() => CompletedWithErrors); }
        }

        public NotificationEventRuleVm Success
        {
            get => _success;
            private set { _success = value; RaisePropertyChanged(() => Success); }
        }

        /// <summary>
        /// Building here and in OnReLoaded means the rules, known contacts and channel flags are
        /// read fresh each time the page is shown.
        /// </summary>
        protected override System.Threading.Tasks.Task OnLoaded()
        {
            BuildEventVms();
            return base.OnLoaded();
        }

        protected override System.Threading.Tasks.Task OnReLoaded()
        {
            BuildEventVms();
            return base.OnReLoaded();
        }

        /// <summary>
        /// The Telegram and email checks run once per build, and all three rule view models get the
        /// same results and the same contacts list.
        /// </summary>
        private void BuildEventVms()
        {
            var rules          = Settings.DefaultNotificationRules;
            var knownContacts  = GetKnownContacts();
            var telegramOk     = NotificationEventRuleVm.IsTelegramConfigured(SettingsService);
            var emailOk        = NotificationEventRuleVm.IsEmailConfigured(SettingsService);

            // For example, the Failure row receives rules.For(JobOutcome.Failure) and a lambda
            // that calls Settings.Save(). Edits made in the row are then saved through the page's
            // own SettingsBackup.
            Failure            = new NotificationEventRuleVm(Loc.Get("BackupSetting_Notification_Failure"),           rules.For(JobOutcome.Failure),           knownContacts, () => Settings.Save(), telegramOk, emailOk);
            CompletedWithErrors = new NotificationEventRuleVm(Loc.Get("BackupSetting_Notification_CompletedWithErrors"), rules.For(JobOutcome.CompletedWithErrors), knownContacts, () => Settings.Save(), telegramOk, emailOk);
            Success             = new NotificationEventRuleVm(Loc.Get("BackupSetting_Notification_Success"),           rules.For(JobOutcome.Success),           knownContacts, () => Settings.Save(), telegramOk, emailOk);
        }

        /// <summary>
        /// Returns an empty list in four cases: SettingsService is null, the share settings are
        /// null, RecentRecipients is null, or the lookup throws. The rule rows therefore always get
        /// a non-null list.
        /// </summary>
        private List<string> GetKnownContacts()
        {
            try
            {
                return SettingsService?.GetSettings<SettingsShare>()?.RecentRecipients
                       ?? new List<string>();
            }
            catch
            {
                return new List<string>();
            }
        }
    }
}
