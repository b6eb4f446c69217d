/*
 * Drives the NeatView dialog, wizard and command view models directly, with no window.
 * GuardedDialog lets a test veto closing through OnClosing, and Page makes IsValid settable. Each
 * test then checks what the view models let through, using WaitForClose, CanExecute and the return
 * values of CloseDialog, GoNext and GoBack.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using NeatView.Misc;
using NeatView.ViewModels;
using Xunit;

namespace DalmeLio.Tests
{
    public class NeatViewTests
    {
        /// <summary>
        /// Wizard page whose validity the test sets by hand; NextPage chains pages, and the page
        /// without one is treated as the last.
        /// </summary>
        private sealed class Page : WizardPageDialogViewModel
        {
            public bool Valid { get; set; } = true;

            public override bool IsValid => Valid;
        }

        private sealed class GuardedDialog : DialogViewModel
        {
            public bool KeepOpen { get; set; }

            /// <summary>
            /// Setting Cancel refuses the close; the test expects the result to stay unset and
            /// WaitForClose to stay pending.
            /// </summary>
            protected override Task OnClosing(CancelEventArgs args)
            {
                args.Cancel = KeepOpen;
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task A_dialog_result_reaches_its_awaiting_caller_unless_closing_is_refused()
        {
            var dialog = new GuardedDialog { KeepOpen = true };
            // Taken before any close attempt, so the test can see the task stay open while closing
            // is refused.
            var awaited = dialog.WaitForClose();

            Assert.False(await dialog.CloseDialog(true));
            Assert.False(awaited.IsCompleted);
            dialog.KeepOpen = false;
            Assert.True(await dialog.CloseDialog(true));
            Assert.True(await awaited);
            // A second close returns false, and DialogResult keeps the first value, true.
            Assert.False(await dialog.CloseDialog(false));          // closed once, the result stays
            Assert.True(dialog.DialogResult);
        }

        [Fact]
        public async Task A_wizard_goes_next_and_back_only_past_valid_pages_and_finishes_after_the_last()
        {
            var last = new Page();
            var first = new Page { NextPage = last, Valid = false };
            var wizard = new WizardViewModel(first);
            // Load is expected to make the first page current.
            await wizard.Load();

            Assert.Same(first, wizard.CurrentPage);
            // The first page is invalid, so Next is disabled and GoNext returns false without
            // moving.
            Assert.False(wizard.NextCommand.CanExecute(null));
            Assert.False(await wizard.GoNext());
            first.Valid = true;
            Assert.True(await wizard.GoNext());
            Assert.Same(last, wizard.CurrentPage);
            Assert.True(wizard.GoBack());
            Assert.Same(first, wizard.CurrentPage);
            // On the first page there is nothing to go back to.
            Assert.False(wizard.BackCommand.CanExecute(null));

            // The first GoNext moves to the last page; the second, past it, closes the wizard with
            // a true result and clears CurrentPage.
            await wizard.GoNext();
            await wizard.GoNext();
            Assert.True(await wizard.WaitForClose());
            Assert.Null(wizard.CurrentPage);
        }

        [Fact]
        public void Commands_follow_their_can_execute_and_announce_changes()
        {
            var allowed = false;
            var runs = 0;
            var command = new DelegateCommand(() => runs++, () => allowed);
            var announced = 0;
            command.CanExecuteChanged += (s, e) => announced++;

            Assert.False(command.CanExecute(null));
            allowed = true;
            // Changing the captured flag raises nothing by itself; listeners hear of it only
            // through RaiseCanExecuteChanged, here once.
            command.RaiseCanExecuteChanged();
            Assert.Equal(1, announced);
            command.Execute(null);
            Assert.Equal(1, runs);

            // runs is 1 here, so executing with "abc" adds 3 and gives 4, while null fails the
            // predicate.
            var typed = new DelegateCommand<string>(s => runs += s.Length, s => s != null);
            Assert.False(typed.CanExecute(null));
            typed.Execute("abc");
            Assert.Equal(4, runs);
        }
    }
}
