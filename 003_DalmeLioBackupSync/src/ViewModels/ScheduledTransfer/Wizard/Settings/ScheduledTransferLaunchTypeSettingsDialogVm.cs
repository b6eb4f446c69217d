/*
 * Backs the launch page of the scheduled-transfer wizard and checks that a scheduled launch has
 * what its schedule type needs. RefreshErrors runs in three cases: the shared view model reports a
 * change to LaunchType or ScheduleType, the ScheduleWeeklyDays or ScheduleOnDateTime wrapper is
 * set, or the user confirms a date in PickDate. Errors holds the outcome and IsValid reads it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.BackupSync.Views.ScheduledTransfer;
using DalmeLio.Core.Localization;
using DalmeLio.Models.ScheduledTransfer;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard.Settings
{
    internal class ScheduledTransferLaunchTypeSettingsDialogVm : AccordionPageDialogViewModel<ScheduledTransferLaunchTypeSettingsDialog>
    {
        /// <summary>
        /// Optional supplier of the overlay that hosts the date picker; without it, PickDate
        /// returns without showing anything.
        /// </summary>
        private readonly Func<SubDialogOverlay> _overlayAccessor;

        public ObservableCollection<UiMessage> Errors { get; } = new ObservableCollection<UiMessage>();

        public ScheduledTransferLaunchTypeSettingsDialogVm(ScheduledTransferItemVm vm,
                                                           Func<SubDialogOverlay> overlayAccessor = null)
        {
            Vm = vm;
            _overlayAccessor = overlayAccessor;
            Tooltip = Loc.Get("ScheduledTransfer.Wizard.Launch.Tooltip");
            Vm.PropertyChanged += OnScheduleShapeChanged;
        }

        private void OnScheduleShapeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Vm.LaunchType) || e.PropertyName == nameof(Vm.ScheduleType))
                RefreshErrors();
        }

        public ScheduledTransferItemVm Vm { get; }
        public override string Title => Loc.Get("Backup.Wizard.Launch.Title");

        public override object Icon => FlatIcon.Get("StopWatchIcon");

        public string ScheduleWeeklyDays
        {
            get => Vm.ScheduleWeeklyDays;
            set
            {
                // An equal value returns early, so rebinding the same day string neither
                // revalidates nor raises PropertyChanged.
                if (value == Vm.ScheduleWeeklyDays)
                    return;
                Vm.ScheduleWeeklyDays = value;
                RefreshErrors();
                RaisePropertyChanged();
            }
        }

        public TimeSpan ScheduleOnDateTime
        {
            get => Vm.ScheduleOnDateTime;
            set
            {
                if (value == Vm.ScheduleOnDateTime)
                    return;
                Vm.ScheduleOnDateTime = value;
                RefreshErrors();
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The Task from PickDate is discarded, so the command returns as soon as PickDate first
        /// awaits.
        /// </summary>
        public ICommand PickDateCommand => new DelegateCommand(() => PickDate());

        private async Task PickDate()
        {
            var overlay = _overlayAccessor?.Invoke();
            if (overlay == null)
                return;
            var picker = new DatePickerDialogViewModel(Vm.ScheduleOnDateDate);
            await overlay.ShowDialog(picker.AsTitleDialog(false), false);
            // A cancelled picker leaves the stored date and the errors unchanged.
            if (picker.DialogResult)
            {
                Vm.ScheduleOnDateDate = picker.SelectedDate;
                RefreshErrors();
            }
        }

        public override bool IsValid => Errors.Any() == false;

        public override bool RefreshErrors()
        {
            Errors.Clear();

            // Manual launches produce no errors, whatever schedule fields remain set.
            if (Vm.LaunchType == LaunchType.Scheduled)
            {
                if (Vm.ScheduleType == ScheduleType.Weekly && string.IsNullOrEmpty(ScheduleWeeklyDays))
                    Errors.Add(UiMessage.AsError(Loc.Get("Backup.Wizard.Launch.SelectDayRequired")));

                if (Vm.ScheduleType == ScheduleType.OnDate)
                {
                    // The model's ScheduleOnDate is compared with DateTime.Now at validation time.
                    // A missing value, or one set an hour in the past, adds the future-date error,
                    // and a value that passed can fall behind now without another refresh.
                    if (Vm.Model.ScheduleOnDate == null || Vm.Model.ScheduleOnDate.Value <= DateTime.Now)
                        Errors.Add(UiMessage.AsError(Loc.Get("ScheduledTransfer.Wizard.Launch.OnDateFutureRequired")));
                }
            }

            return Errors.Count == 0;
        }
    }
}
