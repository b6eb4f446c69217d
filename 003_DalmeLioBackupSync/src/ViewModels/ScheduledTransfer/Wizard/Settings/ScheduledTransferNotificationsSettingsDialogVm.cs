/*
 * Backs the notifications page of the scheduled-transfer wizard, with one rule editor for each of
 * the failure, completed-with-errors and success outcomes. On every load and reload, BuildEventVms
 * makes sure the transfer model has a rule set. It then builds new NotificationEventRuleVm
 * instances over the per-outcome rules, passing in recent share recipients and whether Telegram
 * and email are configured. Settings lookups fall back to defaults when the service, the settings
 * or the value is missing, or when the lookup throws.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DalmeLio.BackupSync.ViewModels.Backup.Wizard.Settings;
using DalmeLio.BackupSync.Views.ScheduledTransfer;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Models.ScheduledTransfer;
using NeatView.Controls;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard.Settings
{
    internal class ScheduledTransferNotificationsSettingsDialogVm : AccordionPageDialogViewModel<ScheduledTransferNotificationsSettingsDialog>
    {
        private NotificationEventRuleVm _failure;
        private NotificationEventRuleVm _completedWithErrors;
        private NotificationEventRuleVm _success;

        public ScheduledTransferNotificationsSettingsDialogVm(ScheduledTransferItemVm vm)
        {
            Vm = vm;
        }

        public ScheduledTransferItemVm Vm { get; }

        [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
        public ISettingsService SettingsService { get; set; }

        public override string Title => Loc.Get("ScheduledTransfer.Wizard.Notifications.Title");

        public override object Icon => FlatIcon.Get("NotificationIcon");

        public NotificationEventRuleVm Failure
        {
            get => _failure;
            // Raises PropertyChanged on every assignment, even of the same instance, so each
            // rebuild refreshes the bound editors.
            private set
            {
                _failure = value;
                RaisePropertyChanged(() => Failure);
            }
        }

        public NotificationEventRuleVm CompletedWithErrors
        {
            get => _completedWithErrors;
            private set
            {
                _completedWithErrors = value;
                RaisePropertyChanged(() => CompletedWithErrors);
            }
        }

        public NotificationEventRuleVm Success
        {
            get => _success;
            private set
            {
                _success = value;
                RaisePropertyChanged(() => Success);
            }
        }

        protected override Task OnLoaded()
        {
            BuildEventVms();
            return base.OnLoaded();
        }

        protected override Task OnReLoaded()
        {
            BuildEventVms();
            return base.OnReLoaded();
        }

        private void BuildEventVms()
        {
            // A transfer without its own rules is given the result of Clone() on the global
            // default, not the global instance itself. From then on it has a rule set that this
            // page edits.
            if (Vm.Model.NotificationRules == null)
                Vm.Model.NotificationRules = GetGlobalDefault().Clone();

            var rules = Vm.Model.NotificationRules;

            var knownContacts = GetKnownContacts();
            var telegramConfigured = NotificationEventRuleVm.IsTelegramConfigured(SettingsService);
            var emailConfigured = NotificationEventRuleVm.IsEmailConfigured(SettingsService);

            // Reload replaces all three editors and re-reads contacts and channel configuration,
            // so setting changes made since the last visit show up here.
            Failure = new NotificationEventRuleVm(Loc.Get("Notifications.Outcome.Failure"), rules.For(JobOutcome.Failed), knownContacts, null, telegramConfigured, emailConfigured);
            CompletedWithErrors = new NotificationEventRuleVm(Loc.Get("Notifications.Outcome.CompletedWithErrors"), rules.For(JobOutcome.CompletedWithErrors), knownContacts, null, telegramConfigured, emailConfigured);
            Success = new NotificationEventRuleVm(Loc.Get("Notifications.Outcome.Success"), rules.For(JobOutcome.Success), knownContacts, null, telegramConfigured, emailConfigured);
        }

        private NotificationRuleSet GetGlobalDefault()
        {
            try
            {
                // Falls back to NotificationRuleSet.CreateDefault() when SettingsService is
                // absent, the settings are null, DefaultNotificationRules is unset or the lookup
                // throws.
                return SettingsService?.GetSettings<SettingsScheduledTransfer>()?.DefaultNotificationRules
                       ?? NotificationRuleSet.CreateDefault();
            }
            catch
            {
                return NotificationRuleSet.CreateDefault();
            }
        }

        private List<string> GetKnownContacts()
        {
            try
            {
                // Any failure or missing value yields an empty list, so the editors always get a
                // non-null contact list.
                return SettingsService?.GetSettings<SettingsShare>()?.RecentRecipients ?? new List<string>();
            }
            catch
            {
                return new List<string>();
            }
        }
    }
}
