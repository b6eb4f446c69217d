/*
 * Collects the server, port, start folder, user name and credentials for an SFTP account in the
 * add-account wizard, and turns them into the wizard's Account object. Property setters hold the
 * typed text. The Account getter copies that text into Wizard.ServiceAccount and fills password or
 * key fields according to AuthType; SetInitialPropsOnEdit does the reverse when an existing
 * account is edited. Before a connection test, ParseAndCleanSftpUrl splits a full address typed
 * into Server into host, path, port and user name, so the test and later Account reads see the
 * separated fields. Passwords and passphrases are read from and written to the AuthPage password
 * boxes rather than held as view-model state.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using DalmeLio.Dialogs.ViewModels.Wizards;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using NeatView.Controls;
using NeatView.Misc;
using DalmeLio.Core.Misc;
using System.Linq.Expressions;
using SFTP.Models;
using System.Threading;
using System.Linq;

namespace SFTP
{
    public class AuthPageViewModel : PasswordAuthPageViewModel
    {
        #region Fields

        AuthType _authType;
        /// <summary>
        /// Kept as text so the field can be empty; the Account getter turns an empty value into
        /// port 22 and otherwise parses it.
        /// </summary>
        string _port;
        string _server;
        string _initialDirectory;
        string _privateKeyFilePath;

        #endregion

        #region Constructors

        public AuthPageViewModel(AddAccountWizardContext wizard) : base(wizard)
        {

        }

        #endregion

        #region Override

        public override Type DialogControl => typeof(AuthPage);

        AuthPage Dialog => Control as AuthPage;

        protected override SubDialogOverlay DialogOverlay => (Control as AuthPage)?.SubDialog;

        #endregion

        #region Commands

        /// <summary>
        /// The expression body builds a new DelegateCommand on every read.
        /// </summary>
        public ICommand SelectKeyFileCommand => new DelegateCommand(OnSelectKeyFile);

        #endregion

        #region Properties

        public virtual string Server
        {
            get
            {
                return _server;
            }
            set
            {
                // Change notification fires only when the value actually differs; the same pattern
                // holds for every property below.
                if (_server != value)
                {
                    _server = value;
                    RaisePropertyChanged(() => Server);
                }
            }
        }

        public virtual string Port
        {
            get
            {
                return _port;
            }
            set
            {
                if (_port != value)
                {
                    _port = value;
                    RaisePropertyChanged(() => Port);
                }
            }
        }

        public string InitialDirectory
        {
            get
            {
                return _initialDirectory;
            }
            set
            {
                if (_initialDirectory != value)
                {
                    _initialDirectory = value;
                    this.RaisePropertyChanged(() => InitialDirectory);
                }
            }
        }

        public AuthType AuthType
        {
            get
            {
                return _authType;
            }
            set
            {
                if (_authType != value)
                {
                    _authType = value;
                    RaisePropertyChanged(() => AuthType);
                }
            }
        }

        public string PrivateKeyFilePath
        {
            get
            {
                return _privateKeyFilePath;
            }
            set
            {
                if (_privateKeyFilePath != value)
                {
                    _privateKeyFilePath = value;
                    this.RaisePropertyChanged(() => PrivateKeyFilePath);
                }
            }
        }

        #endregion

        #region Methods

        protected override bool OnCanTestConnection()
        {
            // Testing needs a non-blank Server plus either a user name or an '@' in Server, as in
            // "user@host", from which ParseAndCleanSftpUrl can take the user name. Server is
            // checked for blankness before Contains is called on it.
            return base.OnCanTestConnection()
                && !string.IsNullOrWhiteSpace(Server)
                && (!string.IsNullOrWhiteSpace(Username) || Server.Contains("@"));
        }

        public override AccountBase Account
        {
            get
            {
                var acc = (Account)Wizard.ServiceAccount;
                acc.Host = Server?.Trim();
                acc.HomePath = InitialDirectory?.Trim();
                acc.AuthType = AuthType;
                acc.Username = Username?.Trim();
                // Credentials are cleared first so that switching AuthType drops the fields of the
                // other method, e.g. a Key account keeps Password null.
                acc.Password = null;
                acc.PrivateKeyFilePath = null;
                acc.PrivateKeyFilePassphrase = null;
                // Empty text becomes 22; otherwise "2222" becomes 2222, and int.Parse throws on
                // non-numeric text.
                if (string.IsNullOrEmpty(Port))
                    acc.Port = 22;
                else
                    acc.Port = int.Parse(Port);

                // Both takes this branch and the key branch below, so it carries password and key
                // together.
                if (AuthType == AuthType.Password || AuthType == AuthType.Both)
                {
                    acc.Password = Dialog.PasswordInput.Password;
                }
                if (AuthType == AuthType.Key || AuthType == AuthType.Both)
                {
                    acc.PrivateKeyFilePath = PrivateKeyFilePath;
                    acc.PrivateKeyFilePassphrase = Dialog.KeyPassphraseInput.Password;
                }
                return acc;
            }
        }

        protected override void SetInitialPropsOnEdit(PasswordAuthAccountBase account)
        {
            base.SetInitialPropsOnEdit(account);
            if (account is Account acc)
            {
                Server = acc.Host;
                InitialDirectory = acc.HomePath;

                AuthType = acc.AuthType;
                // The user name and password are restored only for Password or Both; key path and
                // passphrase only for Key or Both.
                if (AuthType == AuthType.Password || AuthType == AuthType.Both)
                {
                    Username = acc.Username;
                    Dialog.PasswordInput.Password = acc.Password;
                }
                if (AuthType == AuthType.Key || AuthType == AuthType.Both)
                {
                    PrivateKeyFilePath = acc.PrivateKeyFilePath;
                    Dialog.KeyPassphraseInput.Password = acc.PrivateKeyFilePassphrase;
                }
                Port = acc.Port.ToString();
            }
        }

        protected override void SetServerLink(string link)
        {
            Server = link;
        }

        protected override Task TestConnection(CancellationToken cancellationTokenToken)
        {
            ParseAndCleanSftpUrl();
            return base.TestConnection(cancellationTokenToken);
        }

        void ParseAndCleanSftpUrl()
        {
            var addr = ServerAddress.Parse(Server);

            // When the parser yields no address, the fields stay as typed and the test proceeds.
            if (addr == null)
                return;
            // Addresses with an ftp, ftps or webdav scheme are refused with a localized error,
            // which stops the test before it starts.
            if (addr.HasScheme("ftp", "ftps", "webdav"))
            {
                throw new UiException(Loc.Get("InvalidFtpAddressForNativeFtpAccess"));
            }

            GuiUtils.Invoke(
                () =>
                {
                    // The address field keeps the host alone.
                    if (!string.IsNullOrEmpty(addr.Host))
                        Server = addr.Host;
                    // Path and port are overwritten even when the parsed address has none, so a
                    // missing port leaves Port null and the Account getter falls back to 22.
                    InitialDirectory = addr.Path;
                    Port = addr.Port?.ToString();

                    // A user name from the address fills in only when none was entered; with
                    // neither, the name becomes "anonymous".
                    if (addr.Username != null && Username == null)
                        Username = addr.Username;
                    if (Username == null)
                        Username = "anonymous";
                }, true);
        }

        void OnSelectKeyFile()
        {
            var opf = new OpenFileDialog
            {
                Filter = Loc.Get("SSHPrivateKey"),
                Title = Loc.Get("SelectPrivateKeyFile")
            };
            // ShowDialog returns a nullable bool, so only an explicit confirm stores the chosen
            // path; cancel keeps the previous one.
            if (opf.ShowDialog() == true)
            {
                PrivateKeyFilePath = opf.FileName;
            }
        }
        #endregion
    }
}
