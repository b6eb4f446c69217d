/*
 * Accordion section for launch and schedule settings. It checks that an automatic weekly schedule
 * names at least one day, and it runs that check again each time the day string changes.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DalmeLio.BackupSync.Views.Backup;
using DalmeLio.Core.Localization;
using DalmeLio.Models.Backup;
using NeatView.Controls;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.Backup.Wizard.Settings
{
	internal class LaunchTypeSettingsDialogVm : AccordionPageDialogViewModel<LaunchTypeSettingsDialog>
	{
		public ObservableCollection<UiMessage> Errors { get; } = new ObservableCollection<UiMessage>();
		public LaunchTypeSettingsDialogVm(BackupItemVm vm) {
			Vm = vm;
			Tooltip = Loc.Get("Backup.Wizard.Launch.Tooltip");
		}
		public BackupItemVm Vm { get; }
		public override string Title => Loc.Get("Backup.Wizard.Launch.Title");
		public override object Icon => FlatIcon.Get("StopWatchIcon");
		public string ScheduleWeeklyDays
		{
			get { return Vm.ScheduleWeeklyDays; }
			set {
				if (value == Vm.ScheduleWeeklyDays) {
					return;
				}
				Vm.ScheduleWeeklyDays = value;
				// Runs validation before raising the change, so IsValid is already current when
				// the bindings read it.
				RefreshErrors();
				RaisePropertyChanged();
			}
		}
		public override bool IsValid => !Errors.Any();
		public override bool RefreshErrors()
		{
			Errors.Clear();

			// Days are required only for an automatic launch on a weekly schedule. "" is an error,
			// "1" passes, and manual or daily launches always pass.
			if (Vm.LaunchType == LaunchType.Automatic) {
				if (Vm.ScheduleType == ScheduleType.Weekly) {
					if (string.IsNullOrEmpty(ScheduleWeeklyDays)) {
						Errors.Add(UiMessage.AsError(Loc.Get("Backup.Wizard.Launch.SelectDayRequired")));
					}
				}
			}
			return Errors.Count == 0;
		}
	}
}
