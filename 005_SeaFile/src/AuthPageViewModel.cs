using System;
using DalmeLio.Core.Base;
using DalmeLio.Dialogs.ViewModels.Wizards;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;

namespace SeaFile
{
    /// <summary>
    /// Sign-in page for a Seafile account: the server address, user name and password, tested by
    /// signing in and listing the libraries (Api.TestConnection).
    /// </summary>
    public class AuthPageViewModel : PasswordAuthPageViewModel
    {
        private string _server;

        public AuthPageViewModel(AddAccountWizardContext wizard) : base(wizard)
        {
        }

        public override Type DialogControl => typeof(AuthPage);

        /// <summary>
        /// The page's own overlay, where a failed connection test is reported.
        /// </summary>
        protected override NeatView.Controls.SubDialogOverlay DialogOverlay => (Control as AuthPage)?.SubDialog;

        /// <summary>Address of the Seafile server; "https://" is assumed when no scheme is typed.</summary>
        public string Server
        {
            get { return _server; }
            set
            {
                if (_server != value)
                {
                    _server = value;
                    RaisePropertyChanged(() => Server);
                }
            }
        }

        /// <summary>
        /// The credentials and the server go to the wizard's account; a token from earlier
        /// credentials is dropped.
        /// </summary>
        public override AccountBase Account
        {
            get
            {
                var account = (Account)base.Account;
                var server = (Server ?? string.Empty).Trim();
                if (server.Length > 0 && !server.Contains("://"))
                    server = "https://" + server;
                account.Host = server.TrimEnd('/');
                account.AuthToken = null;
                return account;
            }
        }

        protected override bool OnCanTestConnection()
        {
            return base.OnCanTestConnection() && !string.IsNullOrWhiteSpace(Server);
        }

        protected override void SetServerLink(string link)
        {
            Server = link;
        }

        protected override void SetInitialPropsOnEdit(PasswordAuthAccountBase account)
        {
            var seafile = account as Account;
            Server = seafile?.Host;
            Username = account?.Username;
        }
    }
}
