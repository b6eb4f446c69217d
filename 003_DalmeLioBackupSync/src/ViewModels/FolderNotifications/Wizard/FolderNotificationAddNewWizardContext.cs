/*
 * Holds the state shared by the pages of the folder notification create and edit wizard: the item
 * view model that every page edits, the original model when editing, and the overlay used by the
 * folder picker.
 */
using DalmeLio.Core.Base;
using DalmeLio.Models.FolderNotification;
using NeatView.Controls;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications.Wizard
{
    internal sealed class FolderNotificationAddNewWizardContext : WizardContext
    {
        public FolderNotificationAddNewWizardContext()
        {
            // A new item starts as an automatic daily run one hour from now. The weekly day is
            // today as a 1-based day number, so Sunday is 1. It uses a 90-minute interval, watches
            // create, modify and delete events, and has retention off.
            FolderNotificationItem = new FolderNotificationItemVm(new FolderNotificationItem())
            {
                LaunchType = FolderNotificationLaunchType.AutoRun,
                ScheduleType = FolderNotificationScheduleType.Daily,
                ScheduleDailyAt = System.DateTime.Now.AddHours(1).TimeOfDay,
                ScheduleWeeklyAt = System.DateTime.Now.AddHours(1).TimeOfDay,
                ScheduleWeeklyDays = $"{(int)System.DateTime.Now.DayOfWeek + 1}",
                ScheduleEvery = System.TimeSpan.FromMinutes(90),
                ScheduleEveryStartingTime = System.DateTime.Now.TimeOfDay.Add(System.TimeSpan.FromMinutes(90)),
                WatchedEvents = FolderNotificationEventType.CreatedFile | FolderNotificationEventType.ModifiedFile | FolderNotificationEventType.DeletedFile,
                Channel = FolderNotificationChannelType.EmailInApp,
                IsRetentionEnabled = false,
                RetentionType = FolderNotificationRetentionType.Folder,
                RetentionFolderNotificationsAmount = 5,
                RetentionDaysAmount = 30
            };
        }

        public FolderNotificationAddNewWizardContext(FolderNotificationItemVm folderNotificationItem)
        {
            OldModel = folderNotificationItem.Model;
            // Editing works on a JSON clone, so changes made on the pages leave OldModel as it
            // was, and the update later sends both.
            FolderNotificationItem = new FolderNotificationItemVm(DalmeLio.Core.Base.Utils.JsonClone(OldModel));
            IsEdit = true;
        }

        public bool IsEdit { get; private set; }

        public FolderNotificationItemVm FolderNotificationItem { get; set; }

        public FolderNotificationItem Model
        {
            get { return FolderNotificationItem.Model; }
        }

        public SubDialogOverlay Overlay { get; set; }

        public FolderNotificationItem OldModel { get; }
    }
}
