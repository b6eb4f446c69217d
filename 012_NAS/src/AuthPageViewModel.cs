/*
 * Holds the wizard's fields for a NAS account and turns them into the wizard's Account object.
 * Address, Domain, Workgroup and AuthType are bindable properties that raise change events only
 * when their value actually changes. The password is not stored here; it is read from the
 * AuthPage's passwordBox when needed. Reading Account writes these fields into the wizard's
 * ServiceAccount, and SetInitialPropsOnEdit loads them back from a saved account.
 */
using System;
using DalmeLio.Core.Base;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;
using DalmeLio.Dialogs.ViewModels.Wizards;
using NAS.Models;
using System.Windows;
using NeatView.Controls;
using GalaSoft.MvvmLight;

namespace NAS
{
    public class AuthPageViewModel : PasswordAuthPageViewModel
    {
        private string _address;
        private string _domain;
        private string _workgroup;
        private AuthType _authType = AuthType.Standard;

        public AuthPageViewModel(AddAccountWizardContext wizard) : base(wizard)
        {
        }

        /// <summary>
        /// Null until the view control exists; Account and SetInitialPropsOnEdit reach passwordBox
        /// through it.
        /// </summary>
        private AuthPage Dialog
        {
            get { return Control as AuthPage; }
        }
        public override Type DialogControl
        {
            get { return typeof(AuthPage); }
        }

        protected override SubDialogOverlay DialogOverlay
        {
            get { return (Control as AuthPage)?.dialogOverlay; }
        }

        public string Address
        {
            get { return _address; }
            set
            {
                if (_address != value)
                {
                    _address = value;
                    RaisePropertyChanged(() => Address);
                }
            }
        }

        public string Domain
        {
            get { return _domain; }
            set
            {
                if (_domain != value)
                {
                    _domain = value;
                    RaisePropertyChanged(() => Domain);
                }
            }
        }

        public string Workgroup
        {
            get { return _workgroup; }
            set
            {
                if (_workgroup != value)
                {
                    _workgroup = value;
                    RaisePropertyChanged(() => Workgroup);
                }
            }
        }

        public AuthType AuthType
        {
            get { return _authType; }
            set
            {
                if (_authType != value)
                {
                    _authType = value;
                    RaisePropertyChanged("AuthType");
                }
            }
        }

        /// <summary>
        /// Each read first clears Username, Password and Domain, then refills them for the current
        /// AuthType, so credentials from another mode are not carried over. Guest gets the fixed
        /// user name "guest" and no password. Standard stores the workgroup in Domain, and Domain
        /// stores the domain name. For Standard and Domain the password comes from the dialog, so
        /// Control must be an AuthPage by then. Example: Address " \\nas\share " with Guest gives
        /// Address "\\nas\share", Username "guest", and null Password and Domain.
        /// </summary>
        public override AccountBase Account
        {
            get
            {
                var account = (Account)Wizard.ServiceAccount;
                account.Username = null;
                account.Password = null;
                account.Domain = null;
                account.Address = Address?.Trim();

                account.AuthType = AuthType;

                if (AuthType == AuthType.Guest)
                {
                    account.Username = "guest";
                }
                else if (AuthType == AuthType.Standard)
                {
                    account.Username = Username;
                    account.Password = Dialog.passwordBox.Password;
                    account.Domain = Workgroup;
                }
                else if (AuthType == AuthType.Domain)
                {
                    account.Username = Username;
                    account.Password = Dialog.passwordBox.Password;
                    account.Domain = Domain;
                }
                return account;
            }
        }

        protected override void SetInitialPropsOnEdit(PasswordAuthAccountBase account)
        {
            base.SetInitialPropsOnEdit(account);
            var acc = account as Account;
            if (acc != null)
            {
                Username = acc.Username;
                Dialog.passwordBox.Password = acc.Password;
                // For standard logins the saved Domain field holds the workgroup.
                Domain = acc.Domain;
                if (acc.AuthType == AuthType.Standard)
                    Workgroup = acc.Domain;
                Address = acc.Address;
                AuthType = acc.AuthType;
            }
        }
        
        /// <summary>
        /// Test Connection also needs a non-blank address, on top of the base checks.
        /// </summary>
        protected override bool OnCanTestConnection()
        {
            return base.OnCanTestConnection() && !string.IsNullOrWhiteSpace(Address);
        }
    }
}
