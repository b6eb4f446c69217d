/*
 * Settings page for what happens when a scheduled folder notification is missed. It provides only
 * a title, icon and tooltip and exposes the shared FolderNotificationItemVm as Vm. It overrides no
 * validation.
 */
using NeatView.Controls;
using NeatView.ViewModels;
using DalmeLio.BackupSync.Views.FolderNotifications;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications.Wizard.Settings
{
    internal class FolderNotificationMissedRunPolicySettingsDialogVm : AccordionPageDialogViewModel<FolderNotificationMissedRunPolicySettingsDialog>
    {
        public FolderNotificationMissedRunPolicySettingsDialogVm(FolderNotificationItemVm vm)
        {
            Vm = vm;
            Tooltip = "Defines what happens if a scheduled folder notification is missed.";
        }

        public FolderNotificationItemVm Vm { get; }
        public override string Title => "Missed Run Policy";
        public override object Icon => FlatIcon.Get("ProgressAlertIcon");
    }
}
