/*
 * Reuses the add-account wizard context for editing: the account to edit is supplied up front, and
 * SelectedService ignores writes and reads as null, so no new account replaces it.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;

namespace DalmeLio.Dialogs.ViewModels.Wizards
{
	public class EditAccountWizardContext : AddAccountWizardContext
	{
		private readonly AccountBase originalAccount;
		public EditAccountWizardContext(AccountBase account, AccountBase originalAccount)
		{
			this.originalAccount = originalAccount;
			ServiceAccount = account;
		}

		public override StorageServiceEntry SelectedService
		{
			get => null!;
			set
			{

			}
		}

		public AccountBase OriginalAccount => originalAccount;
	}
}
