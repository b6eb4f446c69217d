/*
 * Backs the app-lock settings page. Lock state is read from AppVault and the lock hotkey from
 * HotkeyMap, LockOnHideToTray is written into the shared Settings object, and the password actions
 * open dialogs. IsLockOn, IsLockOff and LockShortcutText are computed on each read rather than
 * stored, so Refresh re-raises their change notifications after load, reload and each password
 * dialog closes, which lets bindings pick up the new state.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;

using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

using DalmeLio.Core.Localization;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Core.Security;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Browser.Hotkeys;
using DalmeLio.ViewModels.AppLock;

using Views;


namespace DalmeLio.ViewModels.Settings
{
	public class AppLockSettingsVm
		   : SettingsPageDialogViewModel<AppLockSettingsView, SettingsAppLock>
	{
		public AppLockSettingsVm()
			: base() { }


		public override string Title => Loc.Get(nameof(Localization.Settings.AppLock));

		public override object Icon => FlatIcon.Get(GlyphName.Key);


		/// <summary>
		/// Both flags read AppVault on every get, so the view only sees a new lock state after
		/// Refresh raises their notifications.
		/// </summary>
		public bool IsLockOn => AppVault.IsPasswordSet;

		public bool IsLockOff => !AppVault.IsPasswordSet;


		public bool LockOnHideToTray
		{
			get => Settings.LockOnHideToTray;
			set
			{
				Settings.LockOnHideToTray = value;
				RaisePropertyChanged(() => LockOnHideToTray);
			}
		}

		public string LockShortcutText
		{
			get
			{
				// A null or empty display string means no hotkey is bound and selects the "none"
				// text; otherwise the string is passed as the argument of the "current" localized
				// format.
				var display = HotkeyMap.GetDisplay(HotkeyActions.LockApp);
				return !String.IsNullOrEmpty(display)
					? Loc.Get(nameof(Localization.Settings.AppLockShortcutCurrent), display)
					: Loc.Get(nameof(Localization.Settings.AppLockShortcutNone));
			}
		}


		/// <summary>
		/// Each getter builds a new command object on every read.
		/// </summary>
		public ICommand SetPasswordCommand => new DelegateCommand(OnSetPassword);
		public ICommand ChangePasswordCommand => new DelegateCommand(OnChangePassword);
		public ICommand RemovePasswordCommand => new DelegateCommand(OnRemovePassword);
		public ICommand LockNowCommand => new DelegateCommand(AppVault.Lock);


		protected override Task OnLoaded()
		{
			Refresh();
			return base.OnLoaded();
		}

		protected override Task OnReLoaded()
		{
			Refresh();
			return base.OnReLoaded();
		}


		private async void OnSetPassword()
		{
			// Refresh runs only after the awaited dialog closes, so the page re-reads the vault
			// state the dialog may have changed.
			await Dialog.Overlay.ShowDialog(new SetAppLockPasswordDialogViewModel().AsTitleDialog());
			Refresh();
		}

		private async void OnChangePassword()
		{
			await Dialog.Overlay.ShowDialog(new ChangeAppLockPasswordDialogViewModel().AsTitleDialog());
			Refresh();
		}

		private async void OnRemovePassword()
		{
			await Dialog.Overlay.ShowDialog(new RemoveAppLockPasswordDialogViewModel().AsTitleDialog());
			Refresh();
		}


		private void Refresh()
		{
			RaisePropertyChanged(() => IsLockOn);
			RaisePropertyChanged(() => IsLockOff);
			RaisePropertyChanged(() => LockShortcutText);
		}
	}
}
