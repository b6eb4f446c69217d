/*
 * Holds the date the user is editing. OkCommand and CancelCommand close the dialog with true or
 * false, and Enter runs OkCommand.
 */
using System;
using System.Windows.Input;
using NeatView.Misc;

namespace NeatView.ViewModels
{
    /// <summary>Lets the user pick a date; SelectedDate holds it after the dialog closed with true.</summary>
    public class DatePickerDialogViewModel : DialogViewModel
    {
        private DateTime _selectedDate;

        public DatePickerDialogViewModel(DateTime selectedDate)
        {
            _selectedDate = selectedDate;
        }

        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                _selectedDate = value;
                RaisePropertyChanged(nameof(SelectedDate));
            }
        }

        /// <summary>
        /// Each read builds a new command. The close task is dropped, so if OnClosing cancels, the
        /// dialog simply stays open.
        /// </summary>
        public ICommand OkCommand => new DelegateCommand(() => _ = CloseDialog(true));

        public ICommand CancelCommand => new DelegateCommand(() => _ = CloseDialog(false));

        protected internal override ICommand EnterCommand => OkCommand;
    }
}
