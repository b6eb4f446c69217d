using System;
using System.Windows;
using DalmeLio.Core.Localization;
using NeatView.ViewModels;

namespace NeatView.Misc
{
    /// <summary>
    /// The standard message dialogs (error, warning, information, question) and the titled frame.
    /// Texts may be localization keys: a key found in the current language is shown translated,
    /// any other text as it is.
    /// </summary>
    public static class DialogsUtil
    {
        public static TextMessageDialogViewModel Error(string text = null, string title = null, string header = null)
        {
            return Message(text, MessageBoxButton.OK, MessageBoxImage.Error, title, header, null);
        }

        public static TextMessageDialogViewModel Error(string text, MessageBoxButton buttons)
        {
            return Message(text, buttons, MessageBoxImage.Error, null, null, null);
        }

        /// <summary>
        /// An error dialog for an exception: the application's readable text for it, else its
        /// message (and inner messages).
        /// </summary>
        public static ErrorMessageDialogViewModel ErrorV2(this Exception ex, string title = null, string header = null, string button = null)
        {
            var dialog = new ErrorMessageDialogViewModel(ex, Describe(ex))
            {
                Header = Localize(header),
                ButtonText = Localize(button),
            };
            dialog.SetTitle(Localize(title));
            return dialog;
        }

        public static TextMessageDialogViewModel Warning(string text, string title = null, string button = null)
        {
            return Message(text, MessageBoxButton.OK, MessageBoxImage.Warning, title, null, button);
        }

        public static TextMessageDialogViewModel Information(string text)
        {
            return Message(text, MessageBoxButton.OK, MessageBoxImage.Information, null, null, null);
        }

        /// <summary>A Yes/No question; onYes runs when it is answered Yes.</summary>
        public static TextMessageDialogViewModel QuestionV2(string text, Action onYes)
        {
            var dialog = Message(text, MessageBoxButton.YesNo, MessageBoxImage.Question, null, null, null);
            dialog.Closed += (s, yes) =>
            {
                if (dialog.Result == MessageBoxResult.Yes)
                    onYes?.Invoke();
            };
            return dialog;
        }

        /// <summary>Shows an error message over the main window.</summary>
        public static void ShowErrorMessage(string text)
        {
            GuiUtils.ShowError(null, text);
        }

        /// <summary>Puts dialog in a frame with its title and a close button (see TitledDialogViewModel).</summary>
        public static TitledDialogViewModel AsTitleDialog(this DialogViewModel dialog, bool hasProgress = false, bool hideMessage = false)
        {
            return new TitledDialogViewModel(dialog, hasProgress, hideMessage: hideMessage);
        }

        private static TextMessageDialogViewModel Message(string text, MessageBoxButton buttons, MessageBoxImage image, string title, string header, string button)
        {
            var dialog = new TextMessageDialogViewModel(Localize(text), buttons, image)
            {
                Header = Localize(header),
                ButtonText = Localize(button),
            };
            dialog.SetTitle(Localize(title));
            return dialog;
        }

        private static string Describe(Exception ex)
        {
            if (ex == null)
                return null;

            if (ex is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
                ex = aggregate.InnerExceptions[0];

            var text = ex.Message;
            for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                if (!string.IsNullOrEmpty(inner.Message) && !text.Contains(inner.Message))
                    text += Environment.NewLine + inner.Message;
            }
            return text;
        }

        internal static string Localize(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var translated = Loc.Get(text);
            if (string.IsNullOrEmpty(translated) || translated == "[" + text + "]")
                return text;
            return translated;
        }
    }
}
