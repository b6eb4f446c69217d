/*
 * Drives the dialog that removes the app-lock password. Remove reads the password box, rejects an
 * empty entry, then runs AppVault.TryRemoveLockPassword on a worker thread. A false result or an
 * exception keeps the dialog open and puts an error in Messages. Only success clears the box and
 * closes with true, while Cancel and Esc close with false.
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

internal class RemoveAppLockPasswordDialogViewModel : DialogViewModel<RemoveAppLockPasswordDialog>
{
	/// <summary>
	/// Each Remove attempt clears this first and then adds at most one error, so only the latest
	/// problem is shown.
	/// </summary>
	public ObservableCollection<UiMessage> Messages { get; } = new();

	public RemoveAppLockPasswordDialogViewModel()
	{
	}

	public override string Title => Loc.Get("46qL+cTmS0O8mzp+ynEfMg");
	public override object Icon => FlatIcon.Get("RyFIbwhejUqTJBJg3+xTfg");

	protected override ICommand EscCommand => CancelCommand;

	protected override bool IsFocused()
	{
		return Dialog.IsKeyboardFocusWithin;
	}

	public ICommand CancelCommand => new DelegateCommand(() => CloseDialog(false));
	public ICommand RemoveCommand => new DelegateCommand(Remove);

	protected override Task OnLoaded()
	{
		Dialog.PasswordInput.Focus();
		return Task.CompletedTask;
	}

	private async void Remove()
	{
		// Ignores a second press while a removal is still running, because this async void method
		// returns to the caller at its first await.
		if (IsBusy)
			return;

		var password = Dialog.PasswordInput.Password;

		Messages.Clear();
		if (string.IsNullOrEmpty(password))
		{
			Messages.Add(UiMessage.AsError(Loc.Get("pdfG0b/IPUO4nvbOoz6icw")));
			return;
		}

		IsBusy = true;
		try
		{
			var ok = await Task.Run(() => AppVault.TryRemoveLockPassword(password));
			if (!ok)
			{
				Messages.Add(UiMessage.AsError(Loc.Get("oR6S86UTcEmtCimhi+qFAg")));
				return;
			}
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Removing the app-lock password failed.");
			Messages.Add(UiMessage.AsError(Loc.Get("3JFRdoPpdUqHf5lBYGNqJQ", ex.Message)));
			return;
		}
		finally
		{
			// Runs on every exit from the try, including the early return for a wrong password, so
			// the dialog never stays busy.
			IsBusy = false;
		}

		// Reached only when the removal returned true without throwing.
		Dialog.PasswordInput.Clear();
		CloseDialog(true);
	}
}
