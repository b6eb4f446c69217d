/*
 * On load, builds the wizard state and a wizard view model that starts at the account selection
 * page. It shows them in the view's m_Wizard container, then closes itself with true once that
 * inner dialog returns.
 */
using System.Threading.Tasks;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;
using DalmeLio.Dialogs.Views.AddAccountWizard;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels.Wizards
{
    public class AddAccountWizardDialogViewModel : DialogViewModel<AddAccountWizardDialog>
    {
        protected override Task OnLoaded()
        {
            // Not awaited, so loading completes at once while the wizard runs.
            SelectServices();

            return base.OnLoaded();
        }

        private async Task SelectServices()
        {
            var wizard = new AddAccountWizard();
            var dialogViewModel = new WizardViewModel(new AccountSelectionPageViewModel(wizard));
            wizard.WizardDialog = dialogViewModel;
            // These back-references let the wizard pages reach the wizard view model and this
            // hosting dialog.
            wizard.Dialog = this;
            
            await this.Dialog.m_Wizard.ShowDialog(wizard.WizardDialog, true);
            // Closes with true however the inner wizard ended.
            await CloseDialog(true);
        }
    }
}
