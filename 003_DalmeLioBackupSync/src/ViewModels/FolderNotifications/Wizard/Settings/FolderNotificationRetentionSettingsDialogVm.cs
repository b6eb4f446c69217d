using NeatView.Controls;
using NeatView.ViewModels;
using DalmeLio.BackupSync.Views.FolderNotifications;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications.Wizard.Settings
{
    /// <summary>
    /// Retention settings page for folder notifications. It supplies only a title, icon and tooltip
    /// and exposes the shared FolderNotificationItemVm as Vm for binding. It overrides no
    /// validation.
    /// </summary>
    internal class FolderNotificationRetentionSettingsDialogVm : AccordionPageDialogViewModel<FolderNotificationRetentionSettingsDialog>
    {
        public FolderNotificationRetentionSettingsDialogVm(FolderNotificationItemVm vm)
        {
            Vm = vm;
            Tooltip = "Controls how long or how many folder notifications are kept.";
        }

        public FolderNotificationItemVm Vm { get; }
        public override string Title => "Retention";
        public override object Icon => FlatIcon.Get("RecycleIcon");
    }
}
