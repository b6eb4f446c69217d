using System.Threading.Tasks;
using System.Windows.Input;

namespace NeatView.ViewModels
{
    /// <summary>
    /// A "please wait" dialog with an optional text. It closes when the owner calls Close, or by
    /// itself when TaskToWait ends. Esc does not close it.
    /// </summary>
    public class BusyDialogViewModel : DialogViewModel
    {
        private string _text;

        public BusyDialogViewModel() : this(null)
        {
        }

        public BusyDialogViewModel(string text)
        {
            _text = text;
            IsBusy = true;
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                RaisePropertyChanged(nameof(Text));
            }
        }

        /// <summary>When set, the dialog closes (with true if it ran to completion) once it ends.</summary>
        public Task TaskToWait { get; set; }

        protected internal override ICommand EscCommand => null;

        protected override async Task OnLoaded()
        {
            if (TaskToWait == null)
                return;

            try
            {
                await TaskToWait;
            }
            catch
            {
                // The owner of the task handles its failure; the dialog only goes away.
            }

            IsBusy = false;
            ForceClose(TaskToWait.Status == TaskStatus.RanToCompletion);
        }
    }
}
