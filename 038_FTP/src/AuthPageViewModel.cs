/*
 * Holds the server, port and connection type typed on the FTP add-account page and turns them into
 * the wizard's service account. Reading Account first parses the server text inside a
 * GuiUtils.Invoke delegate. That parse pulls any port and user info out of the text and into the
 * Port, Username and password fields. It then copies the cleaned values onto the account, with
 * defaults for blanks. Changing ConnectionType also resets Port to that mode's usual number.
 */
using System.Security;
using System.Windows.Controls;
using System;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;
using DalmeLio.Dialogs.ViewModels.Wizards;
using NeatView.Misc;
using GalaSoft.MvvmLight.Ioc;
using DalmeLio.Dialogs.ViewModels;
using System.Linq.Expressions;
using ComponentPro.Net;

namespace FTP
{
    public class AuthPageViewModel : PasswordAuthPageViewModel
    {
        private int _connectionType;
        private string _port;
        private string _server;
        public AuthPageViewModel(AddAccountWizardContext wizard) : base(wizard)
        {
        }

        public override Type DialogControl => typeof(AuthPage);

        /// <summary>
        /// The page's own overlay, where a failed connection test is reported.
        /// </summary>
        protected override NeatView.Controls.SubDialogOverlay DialogOverlay => (Control as AuthPage)?.SubDialog;

        public virtual string Server
        {
            get { return _server; }
            set
            {
                if (_server != value)
                {
                    _server = value;

                    RaisePropertyChanged("Server");
                }
            }
        }

        public virtual string Port
        {
            get { return _port; }
            set
            {
                if (_port != value)
                {
                    _port = value;

                    RaisePropertyChanged("Port");
                }
            }
        }

        public virtual int ConnectionType
        {
            get { return _connectionType; }
            set
            {
                if (_connectionType != value)
                {
                    _connectionType = value;

                    // Mode 0 or 1 gives port "21" and mode 3 gives "990". Mode 2, or any other
                    // value, leaves the current Port as it is.
                    switch (value)
                    {
                        case 0: //None
                            Port = "21";
                            break;
                        case 1: //Explicit
                            Port = "21";
                            break;
                        case 3: //Implicit
                            Port = "990";
                            break;
                    }
                    RaisePropertyChanged("ConnectionType");
                }
            }
        }

        public override AccountBase Account
        {
            get
            {

                GuiUtils.Invoke(() =>
                {
                    var n = Server;

                    if (!n.Contains(@"://"))
                        n = @"ftp://" + Server;
                    var uri = new Uri(n);

                    if (uri.Port != -1)
                    {
                        // A port typed in the Port field wins over one written in the server text.
                        // The text's port only fills an empty field.
                        if (string.IsNullOrEmpty(Port))
                        {
                            _port = uri.Port.ToString();
                            RaisePropertyChanged(() => Port);
                        }
                        // Drops ":port" from the server text, so "host:2121" leaves "host".
                        Server = Server.Replace(":" + uri.Port, string.Empty);
                    }

                    // For "bob:pw@host", Username becomes "bob" and the password box gets "pw".
                    // The server text then loses "bob:pw@". Without a colon, only the user name is
                    // taken.
                    if (uri.UserInfo != string.Empty)
                    {
                        var up = uri.UserInfo.Split(new[] { ':' });
                        Username = up[0];
                        if (up.Length == 2)
                            PasswordBox.Password = up[1];
                        Server = Server.Replace(uri.UserInfo + "@", string.Empty);
                    }
                });


                // The wizard's existing service account object is filled in and returned, not a
                // new one.
                var account = (Account)Wizard.ServiceAccount;
                account.Host = Server;
                // A blank port falls back to 21. Int32.Parse throws on text that is not a whole
                // number.
                if (string.IsNullOrEmpty(Port))
                    account.Port = 21;
                else account.Port = Int32.Parse(Port);
                // With no user name or an empty secure password, "anonymous" is sent for that
                // field.
                account.Username = string.IsNullOrEmpty(Username) ? "anonymous" : Username;
                account.Password = SecurePassword == null || SecurePassword.Length == 0
                    ? "anonymous"
                    : SecurePassword.SecureStringToString();
                // Codes 0 to 3 map to None, Explicit, Auto and Implicit. Any other code leaves the
                // account's SecurityMode unchanged.
                switch (ConnectionType)
                {
                    case 0:
                    account.SecurityMode = SecurityMode.None;
                    break;
                    case 1:
                        account.SecurityMode = SecurityMode.Explicit;
                        break;
                    case 2:
                        account.SecurityMode = SecurityMode.Auto;
                        break;
                    case 3:
                        account.SecurityMode = SecurityMode.Implicit;
                        break;
                }
               
                return account;
            }
        }
    }
}
