/*
 * Drives the dialog for changing the app lock password. It shows the strength of the new password
 * as it is typed, validates the three password boxes, then unlocks the vault with the old password
 * and sets the new one on a background thread. Messages holds a warning added on load, with at
 * most one error inserted above it. The dialog closes with true only after a successful change.
 */
using DalmeLio.Core.Security;
using DalmeLio.Core.Localization;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DalmeLio.ViewModels.AppLock
{
    class ChangeAppLockPasswordDialogViewModel : DialogViewModel<global::Views.ChangeAppLockPasswordDialogView>
    {
        /// <summary>
        /// Null while the new password box is empty, which leaves both strength properties as empty
        /// strings.
        /// </summary>
        SignalStrength? _strength;

        public ObservableCollection<UiMessage> Messages { get; } = new();

        public ChangeAppLockPasswordDialogViewModel()
        {
        }

        public override string Title => Loc.Get("change-app-lock-password.title");
        public override object Icon => FlatIcon.Get("VPNoff");
        public string StrengthKey => _strength?.ToString() ?? string.Empty;
        public string StrengthLabel => _strength.HasValue
            ? PasswordStrengthEvaluator.DescribeStrength(_strength.Value)
            : string.Empty;

        protected override ICommand EscCommand => CancelCommand;

        protected override bool IsFocused()
        {
            return Dialog.IsKeyboardFocusWithin;
        }

        public ICommand CancelCommand => new DelegateCommand(() => CloseDialog(false));

        public ICommand SaveCommand => new DelegateCommand(Save);

        protected override Task OnLoaded()
        {
            Messages.Add(UiMessage.AsWarning(Loc.Get("change-app-lock-password.message")));
            // Reclassifies the password on every change and raises both strength properties, so
            // the view updates as the user types.
            Dialog.NewPasswordBox.PasswordChanged += (_, _) =>
            {
                var pwd = Dialog.NewPasswordBox.Password;
                _strength = string.IsNullOrEmpty(pwd) ? null : PasswordStrengthEvaluator.Classify(pwd);
                RaisePropertyChanged(() => StrengthKey);
                RaisePropertyChanged(() => StrengthLabel);
            };
            Dialog.CurrentPasswordBox.Focus();
            return Task.CompletedTask;
        }

        async void Save()
        {
            // Stops a second save from starting while the background vault work is still running.
            if (IsBusy)
                return;

            string oldPassword = Dialog.CurrentPasswordBox.Password;
            string newPassword = Dialog.NewPasswordBox.Password;
            string newPassword2 = Dialog.ConfirmPasswordBox.Password;

            // Pressing save with text in the current box and an empty new box only moves focus
            // onward; the next check does the same from the new box to the confirm box.
            if (Dialog.CurrentPasswordBox.IsKeyboardFocused && oldPassword.Length > 0 && newPassword.Length == 0)
            {
                Dialog.NewPasswordBox.Focus();
                return;
            }

            if (Dialog.NewPasswordBox.IsKeyboardFocused && newPassword.Length > 0 && newPassword2.Length == 0)
            {
                Dialog.ConfirmPasswordBox.Focus();
                return;
            }

            // The warning added on load sits last, so any count above one means an older error is
            // at index 0; removing it keeps one error shown at most.
            if (Messages.Count > 1)
            {
                Messages.RemoveAt(0);
            }

            // Checks run in order (old empty, new empty, mismatch), and only the first failure is
            // shown.
            if (string.IsNullOrEmpty(oldPassword))
            {
                Messages.Insert(0, UiMessage.AsError(Loc.Get("change-app-lock-password.enter-old-password")));
                return;
            }

            if (string.IsNullOrEmpty(newPassword))
            {
                Messages.Insert(0, UiMessage.AsError(Loc.Get("change-app-lock-password.enter-new-password")));
                return;
            }

            if (newPassword != newPassword2)
            {
                Messages.Insert(0, UiMessage.AsError(Loc.Get("change-app-lock-password.mismatch")));
                return;
            }

            IsBusy = true;
            try
            {
                bool success = await Task.Run(() =>
                {
                    // The old password must open the vault; the vault key is then sealed with the new one.
                    if (!AppVault.TryUnlock(oldPassword))
                        return false;
                    AppVault.SetLockPassword(newPassword);
                    return true;
                });
                // False means the old password did not unlock the vault, so nothing was changed.
                if (!success)
                {
                    Messages.Insert(0, UiMessage.AsError(Loc.Get("change-app-lock-password.wrong-old-password")));
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to change master password");
                // The exception text is shown to the user; the finally block still clears IsBusy
                // on this path and on every other path.
                Messages.Insert(0, UiMessage.AsError(Loc.Get("change-app-lock-password.error", ex.Message)));
                return;
            }
            finally
            {
                IsBusy = false;
            }

            // The boxes are cleared only after a successful change, just before the dialog closes
            // with a true result.
            Dialog.CurrentPasswordBox.Clear();
            Dialog.NewPasswordBox.Clear();
            Dialog.ConfirmPasswordBox.Clear();
            CloseDialog(true);
        }
    }
}
