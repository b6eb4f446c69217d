/*
 * Holds the state that all wizard pages share: the backup view model being edited, the model it
 * was built from in edit mode, and the overlay that the item pickers use. The parameterless
 * constructor fills a new backup with default settings. The other one opens an existing backup for
 * editing.
 */
using System;
using DalmeLio.BackupSync.ViewModels.Backup.Wizard.Settings;
using DalmeLio.Core.Base;
using DalmeLio.Models.Backup;
using DalmeLio.Models.Settings;
using NeatView.Controls;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.Backup.Wizard
{
	internal sealed class AddNewWizardContext : WizardContext
	{
		public AddNewWizardContext()
		{
			// Daily and weekly times come from a DateTime, so they wrap past midnight: at 23:30
			// they become 00:30.
			BackupItem = new BackupItemVm(new BackupItem()) {
				LaunchType = LaunchType.Automatic,
				ScheduleType = ScheduleType.Daily,
				// Daily
				ScheduleDailyAt = DateTime.Now.AddHours(1).TimeOfDay,
				// Weekly
				ScheduleWeeklyAt = DateTime.Now.AddHours(1).TimeOfDay,
				ScheduleWeeklyDays = $"{(int)DateTime.Now.DayOfWeek + 1}",
				// Every
				ScheduleEvery = TimeSpan.FromMinutes(90),
				ScheduleEveryStartingTime = DateTime.Now.TimeOfDay.Add(TimeSpan.FromMinutes(90)),
				IsCompressionEnabled = false,
				IsRetentionEnabled = false,
				RetentionType = RetentionType.MaxBackups,
				RetentionBackupsAmount = 5,
				RetentionDaysAmount = 30
			};
		}
		public AddNewWizardContext(BackupItemVm backupItem)
		{
			OldModel = backupItem.Model;
			// The wizard edits whatever JsonClone returns, not OldModel itself. OldModel is kept
			// so that Update receives both the new and the old model.
			BackupItem = new BackupItemVm(DalmeLio.Core.Base.Utils.JsonClone(OldModel));
			IsEdit = true;
		}
		public bool IsEdit { get; private set; }
		public BackupItemVm BackupItem { get; set; }
		public BackupItem Model => BackupItem.Model;
		public SubDialogOverlay Overlay { get; set; }
		public BackupItem OldModel { get; }
	}
}
