/*
 * Drives the last step of the add-account wizard. The user picks a display name for the account
 * held in the shared wizard context, and Finish stores that account. Loading proposes a name that
 * is not yet taken. Each edit checks the name against existing account titles, and the result
 * decides whether the Finish command is enabled. Saving writes the name into the context's account
 * and adds it on a worker thread, then sets a finish page as the next page and closes the dialog;
 * on failure it shows an error and steps the wizard back.
 */
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Dialogs.Views.AddAccountWizard;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels.Wizards.AddAccount
{
	public class SavePageViewModel : WizardPageDialogViewModel<SavePage>
	{
		private readonly AddAccountWizardContext wizard;
		private string errorMessage;
		private string displayName;
		private readonly RelayCommand goNextCommand;
		private IWizardPage nextPage;

		public SavePageViewModel(AddAccountWizardContext wizard)
		{
			this.wizard = wizard;
			goNextCommand = new RelayCommand(Save, CanSave);
		}

		public RelayCommand GoNextCommand => goNextCommand;

		public override IWizardPage NextPage { get => nextPage; set => nextPage = value; }

		public override object Icon => wizard.ServiceAccount.SmallLogoResourcePath;

		public override System.Collections.Generic.List<MenuItem> Buttons => new()
		{
			MenuItemFactory.Create(Loc.Get("Finish"), goNextCommand)
		};

		public string ErrorMessage
		{
			get => errorMessage;
			set
			{
				if (value == errorMessage)
				{
					return;
				}

				errorMessage = value;
				RaisePropertyChanged(nameof(ErrorMessage));
			}
		}

		public string DisplayName
		{
			get => displayName;
			// Validation runs before the value is stored, and ErrorMessage is set first, so when
			// CanExecuteChanged fires, both fields that CanSave reads are already current.
			set
			{
				if (displayName == value)
				{
					return;
				}

				if (string.IsNullOrWhiteSpace(value))
				{
					ErrorMessage = Loc.Get("Can not be empty");
				}
				else if (IsNameExists(value))
				{
					ErrorMessage = Loc.Get("Display name already exists");
				}
				else
				{
					ErrorMessage = null;
				}
				displayName = value;
				RaisePropertyChanged(() => DisplayName);
				goNextCommand.RaiseCanExecuteChanged();
			}
		}

		private static bool IsNameExists(string name)
		{
			return AccountsProvider.Instance.Accounts.Any(a => a.Title == name);
		}

		public override string Title => Loc.Get("Enter Display Name");

		protected override Task OnLoaded()
		{
			DisplayName = GetDefaultName();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Tries the bare provider name first, then appends 2, 3 and so on; if "Disk" and "Disk 2"
		/// are taken, the result is "Disk 3".
		/// </summary>
		private string GetDefaultName()
		{
			string proposedName = wizard.ServiceAccount.ProviderDisplayName;
			for (int i = 2; IsNameExists(proposedName); i++)
			{
				proposedName = wizard.ServiceAccount.ProviderDisplayName + " " + i.ToString();
			}
			return proposedName;
		}

		/// <summary>
		/// Being async void, it hands control back to the command at the first await, so every
		/// exception must be caught here; the finally block clears IsBusy on both success and
		/// failure.
		/// </summary>
		private async void Save()
		{
			try
			{
				wizard.ServiceAccount.Title = displayName;

				IsBusy = true;
				await Task.Run(AddAccount);

				NextPage = new FinishPageViewModel(wizard).BuildUp();
				CloseDialog(true);
			}
			catch (System.Exception e)
			{
				GuiUtils.Invoke(() =>
				{
					GuiUtils.ShowError(Loc.Get("Account Wizard"), Loc.Get("Error") + $": {e.Message}");
					wizard.WizardDialog?.GoBack();
				}, true);
			}
			finally
			{
				IsBusy = false;
			}
		}

		private bool CanSave()
		{
			return !string.IsNullOrWhiteSpace(displayName) && string.IsNullOrEmpty(ErrorMessage) && !IsBusy;
		}

		private void AddAccount()
		{
			AccountsProvider.Instance.AddNewAccount(wizard.ServiceAccount);
		}
	}
}
