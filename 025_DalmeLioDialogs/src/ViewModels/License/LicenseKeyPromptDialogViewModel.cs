/*
 * Prompts for a license key using localized header and title text. It inherits the prompt behavior
 * and adds no action of its own.
 */
using System.Threading.Tasks;
using DalmeLio.Core.Localization;
using NeatView.Controls;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels.License
{
    public class LicenseKeyPromptDialogViewModel : PromptDialogViewModel
    {
        public LicenseKeyPromptDialogViewModel()
        {

        }

        public override string Header
        {
            get { return Loc.Get("Account.License.DialogHeader"); }
        }

        public override string Title
        {
            get { return Loc.Get("Account.License.DialogTitle"); }
        }

        public override object Icon
        {
            get { return FlatIcon.Get("standard_activity"); }
        }

        protected override Task OnAction()
        {
            // Completes at once, so confirming the prompt runs no extra work here.
            return Task.CompletedTask;
        }
    }
}
