/*
 * Accordion page of the backup wizard for retention settings; it holds the edited job as Vm with a
 * localized tooltip, title and icon, and adds no logic of its own.
 */
using DalmeLio.BackupSync.Views.Backup;
using DalmeLio.Core.Localization;
using NeatView.Controls;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.Backup.Wizard.Settings
{
    class RetentionSettingsDialogVm : AccordionPageDialogViewModel<RetentionSettingsDialog>
    {
        public RetentionSettingsDialogVm(BackupItemVm vm)
        {
            Vm = vm;
            Tooltip = Loc.Get("Backup.Wizard.Retention.Tooltip");
        }

        public BackupItemVm Vm { get; }

        public override string Title => Loc.Get("Backup.Wizard.Retention.Title");
        public override object Icon => FlatIcon.Get("RecycleIcon");
    }
}
