using System.Collections.Generic;
using System.Windows.Input;
using DalmeLio.BackupSync.Views.Backup;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Services;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Models.Backup;
using DalmeLio.Requests.Services;
using NeatView.Controls;
using NeatView.Controls.TabsControl;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.Backup.Dialogs
{
    /// <summary>
    /// Asked at start-up when scheduled backups with the Notify policy missed runs (sent by
    /// BackupService.Init as MissedBackupRunsFound); every choice closes the dialog with a true
    /// result.
    /// </summary>
    public class MissedBackupsAskDialogVm : DialogViewModel<MissedBackupsAskDialog>
    {
        private readonly List<BackupItem> _missedBackups;

        public MissedBackupsAskDialogVm(List<BackupItem> missedBackups)
        {
            _missedBackups = missedBackups ?? new List<BackupItem>();
        }

        public IBackupRequestsService BackupRequestsService { get; set; }

        public IBrowserViewModelService BrowserViewModelService { get; set; }

        public override string Title => Loc.Get("Backup.MissedDialog.Title");

        public override object Icon => FlatIcon.Get("WarningIcon");

        public List<BackupItem> MissedBackups => _missedBackups;

        public ICommand ViewMissedCommand => new DelegateCommand(OnViewMissed);

        public ICommand RunNowCommand => new DelegateCommand(OnRunNow);

        public ICommand DismissCommand => new DelegateCommand(OnDismiss);

        /// <summary>
        /// Opens the backup list filtered to the missed backups: in the host's backup tab when one
        /// is set (BackupTab), otherwise as the backup item of a new browser tab.
        /// </summary>
        private void OnViewMissed()
        {
            if (BackupTab.UseTabHost)
            {
                TabsControlManager.Instance.Open(BackupTab.Create(_missedBackups), null, true);
            }
            else
            {
                var item = new BackupBrowserItemVm().BuildUp();
                item.FilterByMissedBackups = _missedBackups;
                var browser = BrowserViewModelService.CreateInstance(item);
                browser.EnableSplitView = true;
                TabsControlManager.Instance.Open(browser);
            }

            CloseDialog(true);
        }

        private void OnRunNow()
        {
            // Each missed backup is started in list order without waiting for the runs.
            foreach (var backup in _missedBackups)
            {
                BackupRequestsService.Run(backup.Id);
            }

            CloseDialog(true);
        }

        private void OnDismiss()
        {
            CloseDialog(true);
        }
    }
}
