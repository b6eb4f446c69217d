using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using NeatView.Misc;

namespace NeatView.ViewModels
{
    /// <summary>
    /// Runs a wizard: shows one page at a time (CurrentPage, which the view shows as a dialog).
    /// A page closing with true goes on to its NextPage, or finishes the wizard (closes it with
    /// true) when NextPage is null; a page closing with false cancels the wizard. Back returns
    /// to the page before. Navigation needs no WPF.
    /// </summary>
    public class WizardViewModel : DialogViewModel
    {
        private readonly Stack<IWizardPage> _history = new Stack<IWizardPage>();
        private IWizardPage _currentPage;
        private bool _canNavigateBack = true;
        private bool _canCancel = true;
        private int _navigation;
        private ICommand _backCommand;
        private ICommand _nextCommand;
        private ICommand _cancelCommand;

        public WizardViewModel(IWizardPage firstPage)
        {
            FirstPage = firstPage ?? throw new ArgumentNullException(nameof(firstPage));
        }

        public IWizardPage FirstPage { get; }

        /// <summary>The page shown now (null before the wizard is loaded and after it closed).</summary>
        public IWizardPage CurrentPage
        {
            get => _currentPage;
            private set
            {
                _currentPage = value;
                RaisePropertyChanged(nameof(CurrentPage));
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(Icon));
                RaisePropertyChanged(nameof(CanGoBack));
                CurrentPageChanged?.Invoke(this, EventArgs.Empty);
                (_backCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                (_nextCommand as DelegateCommand)?.RaiseCanExecuteChanged();
            }
        }

        public event EventHandler CurrentPageChanged;

        public override string Title => CurrentPage?.Title;

        public override object Icon => CurrentPage?.Icon;

        /// <summary>The pages gone through before the current one, most recent first.</summary>
        public IEnumerable<IWizardPage> History => _history;

        public bool CanGoBack => _canNavigateBack && _history.Count > 0;

        public bool CanCancel
        {
            get => _canCancel;
            private set
            {
                _canCancel = value;
                RaisePropertyChanged(nameof(CanCancel));
                (_cancelCommand as DelegateCommand)?.RaiseCanExecuteChanged();
            }
        }

        public ICommand BackCommand => _backCommand ??= new DelegateCommand(() => GoBack(), () => CanGoBack);

        /// <summary>Goes on from a valid page (the page's own buttons usually do this).</summary>
        public ICommand NextCommand => _nextCommand ??= new DelegateCommand(() => _ = GoNext(), () => CurrentPage != null && CurrentPage.IsValid);

        public ICommand CancelCommand => _cancelCommand ??= new DelegateCommand(() => _ = Cancel(), () => CanCancel);

        protected internal override ICommand EscCommand => CanCancel ? CancelCommand : null;

        /// <summary>From now on Back is not offered (e.g. after the work was done).</summary>
        public void DisableNavigateBack()
        {
            _canNavigateBack = false;
            RaisePropertyChanged(nameof(CanGoBack));
            (_backCommand as DelegateCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>From now on the wizard can't be cancelled, only finished.</summary>
        public void DisableCancel() => CanCancel = false;

        protected override Task OnLoaded()
        {
            if (CurrentPage == null && !IsClosed)
                ShowPage(FirstPage);
            return Task.CompletedTask;
        }

        protected override Task OnClosing(CancelEventArgs args)
        {
            // A wizard closed from outside (Esc, owner closing) takes its page with it.
            if (CurrentPage is DialogViewModel page && !page.IsClosed)
            {
                _navigation++;
                page.ForceClose(false);
            }
            return Task.CompletedTask;
        }

        /// <summary>Closes the current page with true when it is valid; returns whether it did.</summary>
        public async Task<bool> GoNext()
        {
            var page = CurrentPage;
            if (page == null || !page.IsValid)
                return false;
            if (page is DialogViewModel dialog)
                return await dialog.CloseDialog(true);
            PageClosed(page, _navigation, true);
            return true;
        }

        /// <summary>Shows the page before the current one again; returns whether it did.</summary>
        public bool GoBack()
        {
            if (!CanGoBack || IsClosed)
                return false;

            var leaving = CurrentPage;
            var previous = _history.Pop();

            _navigation++;
            if (leaving is DialogViewModel dialog && !dialog.IsClosed)
                dialog.ForceClose(false);

            ShowPage(previous);
            return true;
        }

        /// <summary>Cancels the wizard (closes it with false) unless cancelling was disabled.</summary>
        public async Task<bool> Cancel()
        {
            if (!CanCancel)
                return false;
            return await CloseDialog(false);
        }

        private void ShowPage(IWizardPage page)
        {
            if (page is DialogViewModel dialog)
                dialog.Reopen();

            var navigation = ++_navigation;
            CurrentPage = page;

            // The step is taken as the page closes (on the thread that closed it).
            if (page is DialogViewModel shown)
            {
                EventHandler onClosed = null;
                onClosed = (sender, e) =>
                {
                    shown.Closed -= onClosed;
                    PageClosed(page, navigation, shown.DialogResult);
                };
                shown.Closed += onClosed;
            }
        }

        private void PageClosed(IWizardPage page, int navigation, bool result)
        {
            // Back/close moved on already: this page's closing is no step of the wizard.
            if (navigation != _navigation || IsClosed)
                return;

            if (!result)
            {
                // A page that gives up cancels the wizard; with cancelling disabled it stays.
                if (CanCancel)
                {
                    CurrentPage = null;
                    ForceClose(false);
                }
                else
                {
                    ShowPage(page);
                }
                return;
            }

            var next = page.NextPage;
            if (next == null)
            {
                CurrentPage = null;
                ForceClose(true);
                return;
            }

            _history.Push(page);
            ShowPage(next);
        }
    }
}
