using System;
using DalmeLio.Core.Base;
using DalmeLio.Dialogs.ViewModels.Wizards;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;

namespace Koofr
{
    /// <summary>
    /// Sign-in page for a Koofr account: the e-mail address and an app password, tested by looking
    /// up the account's primary mount (Api.TestConnection).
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

        /// <summary>
        /// Other credentials may belong to another user, whose mount is looked up again.
        /// </summary>
        public override AccountBase Account
        {
            get
            {
                var previousUser = ((Account)Wizard.ServiceAccount).Username;
                // The base writes the typed credentials into the wizard's account.
                var account = (Account)base.Account;
                if (!string.Equals(previousUser, account.Username, StringComparison.OrdinalIgnoreCase))
                    account.MountId = null;
                return account;
            }
        }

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
