using System;
using DalmeLio.Core.Base;
using DalmeLio.Dialogs.ViewModels.Wizards;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;

namespace OpenDrive
{
    /// <summary>
    /// Sign-in page for an OpenDrive account: user name and password, tested by logging in
    /// (Api.TestConnection).
    /// </summary>
    public class AuthPageViewModel : PasswordAuthPageViewModel
    {
        public AuthPageViewModel(AddAccountWizardContext wizard) : base(wizard)
        {
        }

        public override Type DialogControl => typeof(AuthPage);

        /// <summary>
        /// The page's own overlay, where a failed connection test is reported.
        /// </summary>
        protected override NeatView.Controls.SubDialogOverlay DialogOverlay => (Control as AuthPage)?.SubDialog;

        protected override void SetInitialPropsOnEdit(PasswordAuthAccountBase account)
        {
            Username = account?.Username;
            // The stored password fills the box (its PasswordChanged sets SecurePassword), as the
            // SFTP page does, so saving an edit without retyping it keeps it.
            if (account != null && Control is AuthPage page)
                page.PasswordInput.Password = account.Password;
        }
    }
}
