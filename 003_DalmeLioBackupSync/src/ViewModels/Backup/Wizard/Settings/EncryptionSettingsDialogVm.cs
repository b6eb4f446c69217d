/*
 * Accordion section for encryption settings. A PasswordBox is not bound here, so this class copies
 * the password into the backup through its PasswordChanged event and checks that a password exists
 * when encryption is on. The handler is detached around programmatic writes and on closing.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DalmeLio.BackupSync.Views.Backup;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using NeatView.Controls;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.Backup.Wizard.Settings
{
	internal class EncryptionSettingsDialogVm : AccordionPageDialogViewModel<EncryptionSettingsDialog>
	{
		public ObservableCollection<UiMessage> Errors { get; } = new ObservableCollection<UiMessage>();
		public EncryptionSettingsDialogVm(BackupItemVm vm)
		{
			Vm = vm;
			Tooltip = Loc.Get("Backup.Wizard.Encryption.Tooltip");
		}
		public BackupItemVm Vm { get; }
		public bool IsLocalItems => Vm.SourceItems.Any(c => c.AccountId == 1000);
		public override string Title => Loc.Get("Backup.Wizard.Encryption.Title");
		public override object Icon => FlatIcon.Get("EncryptIcon");
		/// <summary>
		/// Only reflects the last RefreshErrors call. Turning encryption on does not add an error
		/// until the password changes or RefreshErrors runs again.
		/// </summary>
		public override bool IsValid => !Errors.Any();
		protected override Task OnLoaded()
		{
			Init();
			return base.OnLoaded();
		}
		protected override Task OnReLoaded()
		{
			Init();
			return base.OnReLoaded();
		}
		private void Init()
		{
			// Detaching first prevents two handlers after a reload, and it keeps the programmatic
			// Password assignment from writing back into Vm through PasswordChanged.
			Dialog.PasswordBox.PasswordChanged -= PasswordBoxOnPasswordChanged;
			Dialog.PasswordBox.Password = Vm.EncryptionPassword ?? string.Empty;
			Dialog.PasswordBox.PasswordChanged += PasswordBoxOnPasswordChanged;
		}
		protected override Task OnClosing(CancelEventArgs args)
		{
			// Detaching on closing keeps later password edits in the dialog from reaching Vm.
			Dialog.PasswordBox.PasswordChanged -= PasswordBoxOnPasswordChanged;
			return base.OnClosing(args);
		}
		private void PasswordBoxOnPasswordChanged(object sender, RoutedEventArgs e)
		{
			Vm.EncryptionPassword = Dialog.PasswordBox.Password;
			RefreshErrors();
		}
		public override bool RefreshErrors()
		{
			Errors.Clear();
			// Only an enabled, blank password is an error. A password of only spaces counts as
			// blank, while an empty password is fine when encryption is off.
			if (Vm.IsEncryptionEnabled && string.IsNullOrWhiteSpace(Vm.EncryptionPassword)) {
				Errors.Add(UiMessage.AsError(Loc.Get("Backup.Wizard.Encryption.PasswordRequired")));
			}
			return Errors.Count == 0;
		}
	}
}
