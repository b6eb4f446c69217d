/*
 * Holds the account that the add-account wizard builds. Choosing a non-null service creates a new
 * account of that entry's Type with a random ID, and later pages read it through ServiceAccount.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels.Wizards
{
	public class AddAccountWizardContext : WizardContext
	{
		private StorageServiceEntry selectedService;
		private AccountBase serviceAccount;

		public virtual StorageServiceEntry SelectedService
		{
			get => selectedService;
			set
			{
				selectedService = value;
				if (value != null)
				{
					ServiceAccount = (AccountBase)System.Activator.CreateInstance(
						SelectedService.Type);
					ServiceAccount.ID = CommonHelper.RandomInt(500000);
				}
			}
		}

		public AccountBase ServiceAccount
		{
			get => serviceAccount;
			protected set => serviceAccount = value;
		}
	}
}
