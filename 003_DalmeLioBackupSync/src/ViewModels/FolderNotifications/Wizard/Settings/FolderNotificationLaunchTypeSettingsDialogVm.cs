/*
 * Settings page for a folder notification's launch type. It works on the shared
 * FolderNotificationItemVm. ScheduleWeeklyDays writes through to Vm and reruns RefreshErrors.
 * IsValid follows the Errors list that RefreshErrors rebuilds.
 */
using NeatView.Controls;
using NeatView.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;
using DalmeLio.BackupSync.Views.FolderNotifications;
using DalmeLio.Models.FolderNotification;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications.Wizard.Settings
{
    internal class FolderNotificationLaunchTypeSettingsDialogVm : AccordionPageDialogViewModel<FolderNotificationLaunchTypeSettingsDialog>
    {
        public ObservableCollection<UiMessage> Errors { get; } = [];

        public FolderNotificationLaunchTypeSettingsDialogVm(FolderNotificationItemVm vm)
        {
            Vm = vm;
            Tooltip = "Controls how and when the folder notification will run.";
        }

        public FolderNotificationItemVm Vm { get; }

        public override string Title => "Launch Type";
        public override object Icon => FlatIcon.Get("StopWatchIcon");

        public string ScheduleWeeklyDays
        {
            get => Vm.ScheduleWeeklyDays;
            set
            {
                // An unchanged value returns early, so it causes no revalidation and no change
                // notice.
                if(value == Vm.ScheduleWeeklyDays)
                    return;
                Vm.ScheduleWeeklyDays = value;
                RefreshErrors();
                RaisePropertyChanged(nameof(ScheduleWeeklyDays));
            }
        }

        public override bool IsValid => !Errors.Any();

        public override bool RefreshErrors()
        {
            Errors.Clear();

            // At least one day is required only for a notification that runs automatically on a
            // weekly schedule. Null and empty both count as no days selected.
            if(Vm.LaunchType == FolderNotificationLaunchType.RunAutomatically && Vm.ScheduleType == FolderNotificationScheduleType.ScheduledWeekly && string.IsNullOrEmpty(ScheduleWeeklyDays))
                Errors.Add(UiMessage.AsError("Please select at least one day"));

            return Errors.Count == 0;
        }
    }
}
