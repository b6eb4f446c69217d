/*
 * Backup settings page: two options pass straight through to the backup settings, and three
 * notification rule editors cover failure, completion with errors and success. The editors are
 * rebuilt from the default notification rules each time the page loads or reloads. Each editor
 * gets the recently used recipients, the settings' Save method and whether Telegram and email are
 * configured.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.BackupSync.Views.Backup;
using DalmeLio.BackupSync.ViewModels.Backup.Wizard.Settings;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Models.Backup;
using NeatView.Controls;

namespace DalmeLio.BackupSync.ViewModels.Backup
{
  public class BackupSettingsVm : SettingsPageDialogViewModel<SettingsDialog, SettingsBackup>
  {
    public override string Title => Loc.Get("Backup.Main.Title");
    public override object Icon => FlatIcon.Get("BackupIcon");

    private NotificationEventRuleVm _failure;
    private NotificationEventRuleVm _completedWithErrors;
    private NotificationEventRuleVm _success;

    public NotificationEventRuleVm Failure { get => _failure; private set { _failure = value; RaisePropertyChanged(() => Failure); } }
    public NotificationEventRuleVm CompletedWithErrors { get => _completedWithErrors; private set { _completedWithErrors = value; RaisePropertyChanged(() => CompletedWithErrors); } }
    public NotificationEventRuleVm Success { get => _success; private set { _success = value; RaisePropertyChanged(() => Success); } }

    public bool AutoDeleteInterruptedBackupData
    {
      get => Settings.AutoDeleteInterruptedBackupData;
      // The setter has no equality check, so it raises a change on every assignment; nothing is
      // saved here.
      set { Settings.AutoDeleteInterruptedBackupData = value; RaisePropertyChanged(() => AutoDeleteInterruptedBackupData); }
    }

    public bool ShowWarningAboutScheduledBackupsOnClose
    {
      get => Settings.ShowWarningAboutScheduledBackupsOnClose;
      set { Settings.ShowWarningAboutScheduledBackupsOnClose = value; RaisePropertyChanged(() => ShowWarningAboutScheduledBackupsOnClose); }
    }

    protected override Task OnLoaded()
    {
      BuildEventVms();
      return base.OnLoaded();
    }

    protected override Task OnReLoaded()
    {
      // Rebuilding on reload makes the editors reflect the current rules and channel setup instead
      // of the earlier instances.
      BuildEventVms();
      return base.OnReLoaded();
    }

    private void BuildEventVms()
    {
      var rules = Settings.DefaultNotificationRules;
      var contacts = GetKnownContacts();
      // The channel flags are read once per build, so configuration changes appear only after the
      // next load or reload.
      var telegram = NotificationEventRuleVm.IsTelegramConfigured(SettingsService);
      var email = NotificationEventRuleVm.IsEmailConfigured(SettingsService);

      Failure = new NotificationEventRuleVm(Loc.Get("Notifications.Outcome.Failure"), rules.For(JobOutcome.Failure), contacts, Settings.Save, telegram, email);
      CompletedWithErrors = new NotificationEventRuleVm(Loc.Get("Notifications.Outcome.CompletedWithErrors"), rules.For(JobOutcome.SuccessWithErrors), contacts, Settings.Save, telegram, email);
      Success = new NotificationEventRuleVm(Loc.Get("Notifications.Outcome.Success"), rules.For(JobOutcome.Success), contacts, Settings.Save, telegram, email);
    }

    private List<string> GetKnownContacts()
    {
      try
      {
        // Missing share settings, missing recipients or any exception all give an empty list, so
        // the editors are still built without suggestions.
        return SettingsService?.GetSettings<SettingsShare>()?.RecentRecipients ?? new List<string>();
      }
      catch
      {
        return new List<string>();
      }
    }
  }
}
