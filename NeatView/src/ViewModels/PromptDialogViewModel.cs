using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.Core.Localization;
using NeatView.Misc;

namespace NeatView.ViewModels
{
    /// <summary>
    /// Asks for one line of text. Confirming checks GetErrorDescription (shown as Error, the
    /// dialog stays open), then runs OnAction and closes with true; Text holds the answer.
    /// </summary>
    public abstract class PromptDialogViewModel : DialogViewModel
    {
        private string _text;
        private string _error;

        public virtual string Header => null;

        public virtual string Watermark => null;

        public string Text
        {
            get => _text;
            set
            {
                if (_text == value)
                    return;
                _text = value;
                RaisePropertyChanged(nameof(Text));
                // The error is cleared while typing and checked again on confirm.
                Error = null;
            }
        }

        /// <summary>The error shown under the text box (null when none).</summary>
        public string Error
        {
            get => _error;
            protected set
            {
                _error = value;
                RaisePropertyChanged(nameof(Error));
                RaisePropertyChanged(nameof(HasError));
            }
        }

        public bool HasError => !string.IsNullOrEmpty(_error);

        public ICommand OkCommand => new DelegateCommand(() => _ = Confirm());

        public ICommand CancelCommand => new DelegateCommand(() => _ = CloseDialog(false));

        protected internal override ICommand EnterCommand => OkCommand;

        /// <summary>The reason the text can't be taken, or null. Empty text is refused.</summary>
        protected virtual string GetErrorDescription()
        {
            return string.IsNullOrWhiteSpace(Text) ? Loc.Get("PromptDialog.Error_Empty") : null;
        }

        /// <summary>Runs when valid text is confirmed, before the dialog closes.</summary>
        protected abstract Task OnAction();

        /// <summary>Validates, runs OnAction and closes with true; returns whether it closed.</summary>
        public async Task<bool> Confirm()
        {
            var error = GetErrorDescription();
            if (error != null)
            {
                Error = error;
                return false;
            }

            IsBusy = true;
            try
            {
                await OnAction();
            }
            finally
            {
                IsBusy = false;
            }

            return await CloseDialog(true);
        }
    }
}
