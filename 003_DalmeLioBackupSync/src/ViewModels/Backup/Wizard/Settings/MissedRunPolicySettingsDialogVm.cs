/*
 * Accordion page of the backup wizard for the missed-run policy; it holds the edited job as Vm and
 * sets its own tooltip, title and icon.
 */
using DalmeLio.BackupSync.Views.Backup;
using DalmeLio.Core.Audio;
using NeatView.Controls;
using NeatView.ViewModels;
using DalmeLio.Core.Localization;

namespace DalmeLio.BackupSync.ViewModels.Backup.Wizard.Settings
{
    class MissedRunPolicySettingsDialogVm : AccordionPageDialogViewModel<MissedRunPolicySettingsDialog>
    {
        public MissedRunPolicySettingsDialogVm(BackupItemVm vm)
        {
            Vm = vm;

            Tooltip =  Loc.Get("Backup.Wizard.MissedPolicy.Tooltip");
        }

        public BackupItemVm Vm { get; }

        public override string Title => Loc.Get("Backup.Wizard.MissedPolicy.Title");
        public override object Icon => FlatIcon.Get("ProgressAlertIcon");
    }
}
