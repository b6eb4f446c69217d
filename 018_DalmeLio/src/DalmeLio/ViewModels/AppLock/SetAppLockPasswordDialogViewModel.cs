/*
 * Drives the dialog that sets the app-lock password. On load it puts a standing warning at the top
 * of Messages, hooks the first box so each change recomputes the strength behind StrengthKey and
 * StrengthLabel, and focuses that box. Save checks both boxes and calls AppVault.SetLockPassword
 * on a worker thread. It closes with true only when that call returns without throwing, while
 * Cancel and Esc close with false.
 */
using DalmeLio.Core.Localization;
using DalmeLio.Core.Security;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Views;

namespace DalmeLio.ViewModels.AppLock;

internal class SetAppLockPasswordDialogViewModel : DialogViewModel<SetAppLockPasswordDialog>
{
	/// <summary>
	/// Null while the first box is empty, so both strength properties then yield an empty string.
	/// </summary>
	private SignalStrength? _strength;
	public ObservableCollection<UiMessage> Messages { get; } = new();

	public SetAppLockPasswordDialogViewModel()
	{
	}

	public override string Title => Loc.Get("ymm/r1ccXUKK3rAvx+KYMQ");
	public override object Icon => FlatIcon.Get("RyFIbwhejUqTJBJg3+xTfg");

	public string StrengthKey => _strength?.ToString() ?? string.Empty;
	public string StrengthLabel => _strength.HasValue ? PasswordStrengthEvaluator.GetLabel(_strength.Value) : string.Empty;

	protected override ICommand EscCommand => CancelCommand;

	protected override bool IsFocused()
	{
		return Dialog.IsKeyboardFocusWithin;
	}

	public ICommand CancelCommand => new DelegateCommand(() => CloseDialog(false));
	public ICommand SaveCommand => new DelegateCommand(Save);

	protected override Task OnLoaded()
	{
		Messages.Add(UiMessage.AsWarning(Loc.Get("c4Yhtemn8ke6uwmfC6k8Qw")));

		Dialog.PasswordBox1.PasswordChanged += (_, _) =>
		{
			var pw = Dialog.PasswordBox1.Password;
			_strength = string.IsNullOrEmpty(pw) ? null : PasswordStrengthEvaluator.GetStrength(pw);
			// Both derived properties are raised by hand because they have no setters and only
			// read _strength.
			RaisePropertyChanged(() => StrengthKey);
			RaisePropertyChanged(() => StrengthLabel);
		};

		Dialog.PasswordBox1.Focus();
		return Task.CompletedTask;
	}

	private async void Save()
	{
		if (IsBusy)
			return;

		var password = Dialog.PasswordBox1.Password;
		var confirm = Dialog.PasswordBox2.Password;

		// Enter in the main box moves to confirmation first.
		if (Dialog.PasswordBox1.IsKeyboardFocused && password.Length > 0 && confirm.Length == 0)
		{
			// Skipped once the confirm box holds text, so Enter in the first box then runs the
			// full save.
			Dialog.PasswordBox2.Focus();
			return;
		}

		// The load-time warning sits at index 0 until an error is inserted above it. Starting from
		// [warning], a failed Save gives [error, warning], and the next Save sees a count of 2 and
		// removes the old error, leaving [warning] again.
		if (Messages.Count > 1) Messages.RemoveAt(0);

		if (string.IsNullOrEmpty(password))
		{
			Messages.Insert(0, UiMessage.AsError(Loc.Get("V2JQ99txuEymR1eIKXsrsQ")));
			return;
		}

		// With focus outside the first box, an empty confirmation against a typed password also
		// lands here.
		if (password != confirm)
		{
			Messages.Insert(0, UiMessage.AsError(Loc.Get("KvWH9+L4jkCH2ouX17XfRg")));
			return;
		}

		IsBusy = true;
		try
		{
			await Task.Run(() => AppVault.SetLockPassword(password));
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Setting the app-lock password failed.");
			Messages.Insert(0, UiMessage.AsError(Loc.Get("3JFRdoPpdUqHf5lBYGNqJQ", ex.Message)));
			return;
		}
		finally
		{
			IsBusy = false;
		}

		// Both boxes are cleared only after a successful save, so after an error the typed text
		// stays for another try.
		Dialog.PasswordBox1.Clear();
		Dialog.PasswordBox2.Clear();
		CloseDialog(true);
	}
}
