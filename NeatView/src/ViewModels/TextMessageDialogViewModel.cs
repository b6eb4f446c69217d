using System.Windows;
using System.Windows.Input;
using NeatView.Misc;

namespace NeatView.ViewModels
{
    /// <summary>
    /// A message box as a dialog: a text, an image kind and the buttons of a MessageBoxButton.
    /// The pressed button is Result; DialogResult is true for OK and Yes.
    /// </summary>
    public class TextMessageDialogViewModel : DialogViewModel
    {
        private MessageBoxResult _result = MessageBoxResult.None;
        private string _title;

        public TextMessageDialogViewModel(string text) : this(text, MessageBoxButton.OK, MessageBoxImage.None)
        {
        }

        public TextMessageDialogViewModel(string text, MessageBoxButton buttons, MessageBoxImage image)
        {
            Text = text;
            Buttons = buttons;
            Image = image;
        }

        public string Text { get; set; }

        /// <summary>A line shown above the text (null: none).</summary>
        public string Header { get; set; }

        /// <summary>The label of the OK button when it is not the default one.</summary>
        public string ButtonText { get; set; }

        public MessageBoxButton Buttons { get; }

        public MessageBoxImage Image { get; }

        public override string Title => _title;

        public void SetTitle(string title)
        {
            _title = title;
            RaisePropertyChanged(nameof(Title));
        }

        public MessageBoxResult Result
        {
            get => _result;
            set
            {
                _result = value;
                RaisePropertyChanged(nameof(Result));
            }
        }

        public bool HasOk => Buttons == MessageBoxButton.OK || Buttons == MessageBoxButton.OKCancel;

        public bool HasYesNo => Buttons == MessageBoxButton.YesNo || Buttons == MessageBoxButton.YesNoCancel;

        public bool HasCancel => Buttons == MessageBoxButton.OKCancel || Buttons == MessageBoxButton.YesNoCancel;

        /// <summary>Closes with the pressed button (parameter: a MessageBoxResult or its name).</summary>
        public ICommand ButtonCommand => new DelegateCommand<MessageBoxResult>(r => Answer(r));

        public ICommand OkCommand => new DelegateCommand(() => Answer(MessageBoxResult.OK));

        public ICommand YesCommand => new DelegateCommand(() => Answer(MessageBoxResult.Yes));

        public ICommand NoCommand => new DelegateCommand(() => Answer(MessageBoxResult.No));

        public ICommand CancelCommand => new DelegateCommand(() => Answer(MessageBoxResult.Cancel));

        protected internal override ICommand EnterCommand => HasYesNo ? YesCommand : OkCommand;

        protected internal override ICommand EscCommand => new DelegateCommand(() => Answer(HasCancel || !HasYesNo ? MessageBoxResult.Cancel : MessageBoxResult.No));

        /// <summary>Records the answer and closes; OK and Yes close with true.</summary>
        public void Answer(MessageBoxResult result)
        {
            Result = result;
            _ = CloseDialog(result == MessageBoxResult.OK || result == MessageBoxResult.Yes);
        }
    }
}
