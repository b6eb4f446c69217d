/*
 * Hosts the screen-recording result page and maps keyboard shortcuts onto the view model's
 * commands. It makes itself focusable and takes focus once loaded, so key presses reach its
 * preview handler. Each shortcut runs its command only if the command exists and can run.
 */
using DalmeLio.Dialogs.ViewModels;
using NeatView.Misc;
using System.Windows;
using System.Windows.Input;

namespace DalmeLio.Dialogs.Views
{
    /// <summary>
    /// Interaction logic for ScreenRecordingPageDialog.xaml
    /// </summary>
    public partial class ScreenRecordingPageDialog
    {
        /// <summary>
        /// Kept as a typed copy of the DataContext so the key handler can reach the commands
        /// without casting.
        /// </summary>
        private readonly ScreenRecordingPageViewModel viewModel;

        public ScreenRecordingPageDialog(ScreenRecordingPageViewModel dx)
        {
            DataContext = viewModel = dx;
            InitializeComponent();
            // A UserControl is not focusable by default, so without this the Focus call in
            // OnLoaded_ would do nothing and no shortcuts would fire.
            Focusable = true;
            Loaded += OnLoaded_;
        }

        private void OnLoaded_(object sender, RoutedEventArgs e)
        {
            Focus();
        }

        /// <summary>
        /// Only Ctrl combinations are handled and all other keys pass through. Ctrl+C copies with
        /// copyButton as the parameter and Ctrl+E opens Explorer. Ctrl+Shift+S quick-shares, and
        /// plain Ctrl+S is left unhandled. A matched key is marked handled even if its command
        /// cannot run.
        /// </summary>
        private void OnPreviewKeyDown_(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
            {
                return;
            }

            var shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

            switch (e.Key)
            {
                case Key.C:
                    ExecuteIfPossible_(viewModel.CopyCommand, copyButton);
                    e.Handled = true;
                    break;

                case Key.E:
                {
                    ExecuteIfPossible_(viewModel.OpenInExplorerCommand, null);
                    e.Handled = true;
                    break;
                }

                case Key.S when shift:
                    ExecuteIfPossible_(viewModel.QuickShareCommand, null);
                    e.Handled = true;
                    break;
            }
        }

        internal void RefreshFocusBorder()
        {
            ToastAnimator.AnimateIn(focusBorder);
        }

        /// <summary>
        /// A null command or one whose CanExecute is false is skipped without error.
        /// </summary>
        private static void ExecuteIfPossible_(ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
