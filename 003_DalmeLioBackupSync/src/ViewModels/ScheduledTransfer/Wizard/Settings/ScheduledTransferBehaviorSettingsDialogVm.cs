/*
 * Supplies the title, icon and tooltip for the behaviour page of the scheduled-transfer wizard,
 * and exposes the shared transfer view model as Vm for the view to bind to.
 */
using DalmeLio.BackupSync.Views.ScheduledTransfer;
using DalmeLio.Core.Localization;
using NeatView.Controls;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard.Settings
{
    internal class ScheduledTransferBehaviorSettingsDialogVm : AccordionPageDialogViewModel<ScheduledTransferBehaviorSettingsDialog>
    {
        public ScheduledTransferBehaviorSettingsDialogVm(ScheduledTransferItemVm vm)
        {
            Vm = vm;
            Tooltip = Loc.Get("ScheduledTransfer.Wizard.Behavior.Tooltip");
        }

        public ScheduledTransferItemVm Vm { get; }

        public override string Title => Loc.Get("ScheduledTransfer.Wizard.Behavior.Title");

        public override object Icon => FlatIcon.Get("TransferIcon");
    }
}
