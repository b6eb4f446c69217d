using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace NeatView.ViewModels
{
    /// <summary>
    /// Shows another dialog (Content) under a title bar with its Title and Icon and a close
    /// button. Closes together with the inner dialog and with its result; closing the frame
    /// closes the inner dialog with false.
    /// </summary>
    public class TitledDialogViewModel : DialogViewModel
    {
        /// <param name="content">The dialog shown inside the frame.</param>
        /// <param name="hasProgress">Show a progress bar under the title while the dialog is busy.</param>
        /// <param name="hasCaption">Show the title bar.</param>
        /// <param name="hideMessage">Show only the dialog's view, without the frame's message line.</param>
        public TitledDialogViewModel(DialogViewModel content, bool hasProgress = false, bool hasCaption = true, bool hideMessage = false)
        {
            Content = content ?? throw new ArgumentNullException(nameof(content));
            HasProgress = hasProgress;
            HasCaption = hasCaption;
            HideMessage = hideMessage;
            PreventClose = content.PreventClose;
            Content.PropertyChanged += OnContentPropertyChanged;
        }

        /// <summary>The dialog shown inside the frame.</summary>
        public DialogViewModel Content { get; }

        public bool HasProgress { get; }

        public bool HasCaption { get; }

        /// <summary>Set when the frame shows only the inner dialog's view, without its message line.</summary>
        public bool HideMessage { get; }

        public override string Title => Content.Title;

        public override object Icon => Content.Icon;

        protected internal override ICommand EscCommand => Content.EscCommand;

        protected internal override ICommand EnterCommand => Content.EnterCommand;

        protected internal override bool IsFocused() => Content.IsFocused();

        protected override Task OnLoaded() => CloseWithContent();

        /// <summary>The frame shown again: its dialog is shown again too.</summary>
        protected override Task OnReLoaded()
        {
            Content.Reopen();
            return CloseWithContent();
        }

        private async Task CloseWithContent()
        {
            var result = await Content.WaitForClose();
            ForceClose(result);
        }

        protected override async Task OnClosing(CancelEventArgs args)
        {
            if (!Content.IsClosed && !await Content.CloseDialog(false))
                args.Cancel = true;
        }

        private void OnContentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PreventClose))
                PreventClose = Content.PreventClose;
            else if (e.PropertyName == nameof(Title) || e.PropertyName == nameof(Icon) || e.PropertyName == nameof(IsBusy))
                RaisePropertyChanged(e.PropertyName);
        }
    }
}
