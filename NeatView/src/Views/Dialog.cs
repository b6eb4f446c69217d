using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NeatView.Controls;
using NeatView.ViewModels;

namespace NeatView.Views
{
    /// <summary>
    /// A top-level window showing one dialog view model (for dialogs opened outside the main
    /// window: command-line verbs, transfers, host key checks). The window closes when the dialog
    /// closes; closing the window asks the dialog to close. It holds its own overlays so the
    /// dialog's sub-dialogs have somewhere to go.
    /// </summary>
    public class Dialog : CustomChromeWindow
    {
        private readonly Grid _root;
        private DialogViewModel _viewModel;
        private bool _closingFromViewModel;
        private bool _isModal;

        public Dialog()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = true;

            SubDialogOverlay = new SubDialogOverlay();
            DialogsControl = new DialogsControl();
            _root = new Grid();
            _root.Children.Add(SubDialogOverlay);
            _root.Children.Add(DialogsControl);
            Content = _root;
        }

        public Dialog(DialogViewModel viewModel) : this()
        {
            SetViewModel(viewModel);
        }

        /// <summary>The dialog shown by this window.</summary>
        public DialogViewModel ViewModel => _viewModel;

        /// <summary>Overlay over the dialog, for its sub-dialogs.</summary>
        public SubDialogOverlay SubDialogOverlay { get; }

        /// <summary>Window-wide layer for overlays made on demand.</summary>
        public DialogsControl DialogsControl { get; }

        /// <summary>The text the window was closed with (see <see cref="Close(string)"/>).</summary>
        public string CloseReason { get; private set; }

        private void SetViewModel(DialogViewModel viewModel)
        {
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            viewModel.Reset();
            var view = viewModel.CreateControl();
            _root.Children.Insert(0, view);

            DataContext = viewModel;
            SetBinding(TitleProperty, new Binding(nameof(DialogViewModel.Title)) { Source = viewModel, Mode = BindingMode.OneWay });

            viewModel.Closed += OnViewModelClosed;
            view.Loaded += OnViewLoaded;
        }

        private async void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).Loaded -= OnViewLoaded;
            await _viewModel.Load();
        }

        private void OnViewModelClosed(object sender, EventArgs e)
        {
            var result = _viewModel.DialogResult;
            _viewModel.Closed -= OnViewModelClosed;
            Dispatcher.Invoke(() =>
            {
                _closingFromViewModel = true;
                // DialogResult may only be set on a window shown with ShowDialog; setting it closes the window.
                if (_isModal && IsVisible)
                    DialogResult = result;
                else
                    Close();
            });
        }

        /// <summary>Shows the window modally; returns the dialog's result.</summary>
        public new bool? ShowDialog()
        {
            _isModal = true;
            try
            {
                return base.ShowDialog();
            }
            finally
            {
                _isModal = false;
            }
        }

        /// <summary>Closes the window from any thread, recording why.</summary>
        public void Close(string reason)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => Close(reason));
                return;
            }
            CloseReason = reason;
            _closingFromViewModel = true;
            _viewModel?.ForceClose(false);
            if (IsVisible || IsLoaded)
                Close();
        }

        protected override async void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (e.Cancel || _closingFromViewModel || _viewModel == null || _viewModel.IsClosed)
                return;

            // The dialog decides (OnClosing may refuse); the window closes when it does.
            e.Cancel = true;
            await _viewModel.CloseDialog(false);
        }

        protected override void OnClosed(EventArgs e)
        {
            SubDialogOverlay.Dispose();
            _viewModel?.ForceClose(false);
            base.OnClosed(e);
        }
    }
}
