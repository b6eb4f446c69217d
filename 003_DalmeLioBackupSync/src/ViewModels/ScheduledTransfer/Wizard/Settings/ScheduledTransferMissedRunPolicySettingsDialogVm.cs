/*
 * Provides the title, icon and tooltip for the wizard page where the missed-run policy is chosen,
 * and exposes the shared transfer view model as Vm for the view's bindings.
 */
using DalmeLio.BackupSync.Views.ScheduledTransfer;
using DalmeLio.Core.Localization;
using NeatView.Controls;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard.Settings
{
    internal class ScheduledTransferMissedRunPolicySettingsDialogVm : AccordionPageDialogViewModel<ScheduledTransferMissedRunPolicySettingsDialog>
    {
        public ScheduledTransferMissedRunPolicySettingsDialogVm(ScheduledTransferItemVm vm)
        {
            Vm = vm;
            Tooltip = Loc.Get("ScheduledTransfer.Wizard.MissedPolicy.Tooltip");
        }

        public ScheduledTransferItemVm Vm { get; }

        public override string Title => Loc.Get("Backup.Wizard.MissedPolicy.Title");

        public override object Icon => FlatIcon.Get("ProgressAlertIcon");
    }
}
