/*
 * Shows either the password panel or the reset confirmation, switched by IsResetConfirmVisible.
 * Forgot swaps to the confirmation, and Cancel reset swaps back and refocuses the box. Unlock runs
 * AppVault.TryUnlock off the UI thread and keeps the dialog open with the text selected after a
 * wrong password. Confirming a reset runs AppVault.ResetForgottenPassword. Both paths leave
 * through Close, the only place that clears the PreventClose flag the constructor sets.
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

/// <summary>
/// Prompts for the app password. Blocks close until unlocked or
/// until the user confirms a reset.
/// </summary>
internal class UnlockAppDialogViewModel : DialogViewModel<UnlockAppDialog>
{
	private bool _isResetConfirmVisible;

	public ObservableCollection<UiMessage> Messages { get; } = new();

	public UnlockAppDialogViewModel(bool allowReset)
	{
		AllowReset = allowReset;
		PreventClose = true;
	}

	public override string Title => Loc.Get("IQ0004yHe029AVmch2kx7Q");

	public bool AllowReset { get; }

	public bool IsResetConfirmVisible
	{
		get => _isResetConfirmVisible;
		// Raises both properties because IsPasswordPanelVisible is derived from the same field,
		// and the two panels are always opposite.
		private set
		{
			_isResetConfirmVisible = value;
			RaisePropertyChanged(() => IsResetConfirmVisible);
			RaisePropertyChanged(() => IsPasswordPanelVisible);
		}
	}

	public bool IsPasswordPanelVisible => !_isResetConfirmVisible;

	public ICommand UnlockCommand => new DelegateCommand(OnUnlock);
	public ICommand ForgotCommand => new DelegateCommand(() =>
	{
		// Earlier unlock errors are dropped before the confirmation panel appears.
		Messages.Clear();
		IsResetConfirmVisible = true;
	});
	public ICommand CancelResetCommand => new DelegateCommand(() =>
	{
		IsResetConfirmVisible = false;
		FocusPassword();
	});
	public ICommand ConfirmResetCommand => new DelegateCommand(OnConfirmReset);

	protected override Task OnLoaded()
	{
		FocusPassword();
		return base.OnLoaded();
	}

	private void FocusPassword()
	{
		GuiUtils.Invoke(() =>
		{
			Dialog.PasswordInput.Focus();
			Keyboard.Focus(Dialog.PasswordInput);
		}, true);
	}

	private async void OnUnlock()
	{
		if (IsBusy)
			return;

		Messages.Clear();
		var password = Dialog.PasswordInput.Password;
		if (password.Length == 0)
		{
			Messages.Add(UiMessage.AsError(Loc.Get("YqkWk8tJDk2+4YeI8Sk1DA")));
			return;
		}

		IsBusy = true;
		try
		{
			var ok = await Task.Run(() => AppVault.TryUnlock(password));
			if (!ok)
			{
				Messages.Add(UiMessage.AsError(Loc.Get("lWrqaYJd2UKJUOy1wpTkKg")));
				// Selecting the rejected text lets the next keystrokes replace it.
				Dialog.PasswordInput.SelectAll();
				FocusPassword();
				return;
			}
			Dialog.PasswordInput.Clear();
			// Goes through Close rather than CloseDialog so PreventClose is lifted first.
			Close();
		}
		finally
		{
			IsBusy = false;
		}
	}

	private async void OnConfirmReset()
	{
		if (IsBusy)
			return;

		IsBusy = true;
		try
		{
			await Task.Run(AppVault.ResetForgottenPassword);
			Close();
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Resetting the forgotten password failed.");
			// On failure the view returns to the password panel and shows the raw exception
			// message, not a localized text.
			IsResetConfirmVisible = false;
			Messages.Add(UiMessage.AsError(ex.Message));
		}
		finally
		{
			IsBusy = false;
		}
	}

	private void Close()
	{
		// Cleared before CloseDialog because the constructor set it to keep the dialog open.
		PreventClose = false;
		CloseDialog(true);
	}
}
