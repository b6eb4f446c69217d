/*
 * Settings page for scheduled transfers. It exposes the warning-on-close flag and one notification
 * rule editor for each job outcome: failure, completed with errors, and success. The three editors
 * are rebuilt from Settings.DefaultNotificationRules each time the page loads or reloads, so they
 * show the stored rules at that moment. Each editor receives Settings.Save as the callback that
 * persists its changes. Recent share recipients form the contact list offered to every editor.
 */
using System.Threading.Tasks;
using DalmeLio.BackupSync.Views.ScheduledTransfer;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Models.ScheduledTransfer;
using NeatView.Controls;
using NeatView.Utilities;
using DalmeLio.Core.Models.Telegram;
using NeatView.Extent;
using DalmeLio.BackupSync.ViewModels.Backup.Wizard.Settings;
using System.Collections.Generic;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer
{
   public class ScheduledTransferSettingsVm : SettingsPageDialogViewModel<ScheduledTransferSettingsDialog, SettingsScheduledTransfer>
   {
      public override string Title => Loc.Get("ScheduledTransfer.Main.Title");

      public override object Icon => FlatIcon.Get("ScheduleIcon");

      private NotificationEventRuleVm _failure;
      public NotificationEventRuleVm Failure { get => _failure; private set { _failure = value; RaisePropertyChanged(() => Failure); } }

      private NotificationEventRuleVm _completedWithErrors;
      public NotificationEventRuleVm CompletedWithErrors { get => _completedWithErrors; private set { _completedWithErrors = value; RaisePropertyChanged(() => CompletedWithErrors); } }

      private NotificationEventRuleVm _success;
      public NotificationEventRuleVm Success { get => _success; private set { _success = value; RaisePropertyChanged(() => Success); } }

      /// <summary>
      /// Reads and writes straight through to Settings, and raises the change notification after
      /// the stored value is set.
      /// </summary>
      public bool ShowWarningAboutScheduledTransfersOnClose
      {
         get => Settings.ShowWarningAboutScheduledTransfersOnClose;
         set
         {
            Settings.ShowWarningAboutScheduledTransfersOnClose = value;

            RaisePropertyChanged(() => ShowWarningAboutScheduledTransfersOnClose);
         }
      }

      #region Overrides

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

      #endregion

      #region Helper

      /// <summary>
      /// Looks up the contact list and the Telegram and email availability once, then gives the
      /// same list instance and flags to all three editors. Each editor gets only its own outcome's
      /// entry, through ruleSet.For. Assigning the properties raises change notifications, so bound
      /// views switch to the new editors.
      /// </summary>
      private void BuildEventVms()
      {
         NotificationRuleSet ruleSet = Settings.DefaultNotificationRules;
         List<string> knownContacts = GetKnownContacts();
         bool telegramEnabled = NotificationEventRuleVm.IsTelegramConfigured(SettingsService);
         bool emailEnabled = NotificationEventRuleVm.IsEmailConfigured(SettingsService);

         Failure = new NotificationEventRuleVm(Loc.Get("Notifications.Outcome.Failure"), ruleSet.For(JobOutcome.Failure), knownContacts, Settings.Save, telegramEnabled, emailEnabled);
         CompletedWithErrors = new NotificationEventRuleVm(Loc.Get("Notifications.Outcome.CompletedWithErrors"), ruleSet.For(JobOutcome.CompletedWithErrors), knownContacts, Settings.Save, telegramEnabled, emailEnabled);
         Success = new NotificationEventRuleVm(Loc.Get("Notifications.Outcome.Success"), ruleSet.For(JobOutcome.Success), knownContacts, Settings.Save, telegramEnabled, emailEnabled);
      }

      /// <summary>
      /// Returns a new empty list when SettingsService is null, the share settings are null,
      /// RecentRecipients is null, or reading them throws, so callers never get null.
      /// </summary>
      private List<string> GetKnownContacts()
      {
         try
         {
            return SettingsService?.GetSettings<SettingsShare>()?.RecentRecipients ?? new List<string>();
         }
         catch
         {
            return new List<string>();
         }
      }

      #endregion
   }
}
