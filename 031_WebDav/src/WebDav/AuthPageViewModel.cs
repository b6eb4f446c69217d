/*
 * View model for the WebDAV step of the add-account wizard. It holds the server, auth type and
 * initial directory alongside the base class's username and password. On edit it fills these from
 * an existing account, including writing the password directly into the page's password box.
 * Before the base connection test it normalises the server URL, and reading Account copies all
 * fields back into the wizard's service account.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.ViewModels.Wizards;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using NeatView.Controls;
using NeatView.Misc;
using WebDav.Models;
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace WebDav
{
    public class AuthPageViewModel : PasswordAuthPageViewModel
    {
        string _server;
        AuthType _authType = AuthType.Basic;
        private String _initialDirectory;

        public AuthPageViewModel(AddAccountWizardContext wizard)
            :base(wizard)
        {
        }

        public override Type DialogControl => typeof(AuthPage);

        private AuthPage Dialog
        {
            get
            {
                return this.Control as AuthPage;
            }
        }

        protected override SubDialogOverlay DialogOverlay
        {
            get
            {
                return (this.Control as AuthPage)?.SubDialog;
            }
        }

        public virtual string Server
        {
            get => this._server;
            set
            {
                if (this._server != value)
                {
                    this._server = value;
                    this.RaisePropertyChanged(nameof(this.Server));
                }
            }
        }

        public AuthType AuthType
        {
            get => this._authType;
            set
            {
                if (value == _authType)
                {
                    return;
                }

                _authType = value;
                // IsUnauthenticated is derived from AuthType, so it is raised here too to keep its
                // bindings in step.
                RaisePropertyChanged(() => AuthType);
                RaisePropertyChanged(() => IsUnauthenticated);
            }
        }

        public bool IsUnauthenticated
        {
            get => this.AuthType == AuthType.Unauthenticated;
        }

        /// <summary>
        /// Every read writes the trimmed form values into the wizard's shared account object and
        /// converts the secure password to a plain string, so this getter has side effects.
        /// </summary>
        public override AccountBase Account
        {
            get
            {
                var account = (Account)this.Wizard.ServiceAccount;
                account.Username = this.Username?.Trim();
                account.Password = this.SecurePassword?.SecureStringToString();
                account.Host = this.Server?.Trim();
                account.AuthType = this.AuthType;

                return account;
            }
        }

        protected override void SetInitialPropsOnEdit(PasswordAuthAccountBase account)
        {
            base.SetInitialPropsOnEdit(account);

            if (account is Account wAccount)
            {
                this.Username = wAccount.Username?.Trim();
                // Setting the box's Password fires PassChanged on the page, which in turn fills
                // SecurePassword on this view model.
                this.Dialog.PasswordInput.Password = wAccount.Password;
                this.Server = wAccount.Host?.Trim();
                this.AuthType = wAccount.AuthType;
            }
        }

        protected override Task TestConnection(CancellationToken cancellationTokenToken)
        {
            GuiUtils.Invoke(() => {
                if (!this.Server.StartsWith("http://") && !this.Server.StartsWith("https://"))
                {
                    this.Server = "http://" + this.Server;
                }
                this.Server = this.Server.TrimEnd('/');
            }, true);

            return base.TestConnection(cancellationTokenToken);
        }

        /// <summary>
        /// A blank server disables the test, in addition to whatever the base class requires.
        /// </summary>
        protected override bool OnCanTestConnection()
        {
            return base.OnCanTestConnection() &&
                    !String.IsNullOrWhiteSpace(this.Server);
        }
    }
}
