/*
 * Runs the wizard page that authorizes an OAuth account. When the page loads, it creates a random
 * state value, subscribes to the HTTP handler's redirect event and asks the account's API for an
 * authorization URL carrying that state. The user can open that URL or copy it. When a redirect
 * arrives, HandleRedirected checks that its state matches, extracts the code and state, and
 * exchanges them through the API. It then advances: in add mode to the save page, otherwise by
 * saving the edits. OnClosing unsubscribes from the event, so redirects are handled only while the
 * page is open.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Localization;
using DalmeLio.Dialogs.Misc;
using DalmeLio.Dialogs.Views.AddAccountWizard;
using NeatView.Controls;
using NeatView.Extent;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Core.Models;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;
using NeatView.Enum;

using static DalmeLio.Dialogs.Misc.StringIds;

namespace DalmeLio.Dialogs.ViewModels.Wizards.AddAccount
{
    public class AuthorizeOAuthAccountPageViewModel : AuthBasePageViewModel
    {
        /// <summary>
        /// Set in OnLoaded and sent with the authorization URL; a redirect is accepted only if its
        /// state equals this value exactly, and while it is empty every redirect is rejected.
        /// </summary>
        private string _state;
        private string _authUrl;
        private IWizardPage _nextPage;

        public AuthorizeOAuthAccountPageViewModel(AddAccountWizardContext wizard)
            : base(wizard)
        {
            AuthorizeCommand = new RelayCommand(AuthorizeCommandExecute);
            // Always executable; it is the single wizard button and is also called directly after
            // a successful redirect.
            GoNextCommand = new RelayCommand(GoNextCommandExecute, () => true);
            CopyToClipboardCommand = new RelayCommand(CopyToClipboardCommandExecute, CopyToClipboardCommandCanExecute);
        }

        /// <summary>
        /// Null when the control is not an AuthorizeOAuthAccountPage, so OnLoaded guards its
        /// overlay calls with null-conditional access.
        /// </summary>
        protected override SubDialogOverlay DialogOverlay => (Control as AuthorizeOAuthAccountPage)?.overlay;

        /// <summary>
        /// Add mode sets the next page to the save page before closing with true, so the wizard
        /// moves on to saving; edit mode saves the changes and closes instead.
        /// </summary>
        private async void GoNextCommandExecute()
        {
            if (IsAdd)
            {
                NextPage = new SavePageViewModel(Wizard);
                await CloseDialog(true);
            }
            else
                await SaveEditChangesAndClose();
        }

        /// <summary>
        /// Throws InvalidCastException if the wizard's account is not an OAuthAccountBase.
        /// </summary>
        public override AccountBase Account => (OAuthAccountBase) Wizard.ServiceAccount;

        public override Type DialogControl => typeof(AuthorizeOAuthAccountPage);

        public override string Title => Loc.Get(_33265, Wizard.ServiceAccount.ProviderDisplayName);

        public override IWizardPage NextPage
        {
            get { return _nextPage; }
            set { _nextPage = value; }
        }

        private RelayCommand GoNextCommand { get; set; }

        public override List<MenuItem> Buttons
        {
            get
            {
                // A new list is built on each read; only its label differs between modes, and edit
                // mode colors it Success.
                var items = new List<MenuItem>();

                if (IsAdd) items.Add(MenuItemFactory.Create(Loc.Get(_33266), GoNextCommand));
                else
                {
                    var goNext = MenuItemFactory.Create(Loc.Get(_33268), GoNextCommand);
                    goNext.SetValue(ButtonExtensions.ButtonColorProperty, ButtonColor.Success);
                    items.Add(goNext);
                }

                return items;
            }
        }

        public RelayCommand AuthorizeCommand { get; set; }

        public string AuthUrl
        {
            get { return _authUrl; }
            private set { _authUrl = value; }
        }

        public bool IsAuthUrlRetrieved => !string.IsNullOrEmpty(AuthUrl);

        public RelayCommand CopyToClipboardCommand { get; set; }

        /// <summary>
        /// Any failure closes the busy dialog and shows the error, skipped when there is no
        /// overlay, then closes the whole wizard dialog.
        /// </summary>
        protected override async Task OnLoaded()
        {
            var dialogViewModel = new BusyDialogViewModel(null);
            DialogOverlay?.ShowDialog(dialogViewModel);
            try
            {
                _state = CommonHelper.RandomString(7);
                // Subscribing before requesting the URL ensures a quick redirect is already
                // checked against this state.
                AddAccountHttpHandler.Instance.OnOauthResponseReceived += HandleRedirected;
                await RetrieveAuthUrl();
                await dialogViewModel.Close(true);
            }
            catch (Exception e)
            {
                await dialogViewModel.Close(true);
                await (DialogOverlay?.ShowDialog(DialogsUtil.Error(e.Message, _3651, null)) ??
                       Task.CompletedTask);
                await CloseDialog(true);
            }
        }

        /// <summary>
        /// Raised by the HTTP handler. A rejected or failed redirect shows an error on the UI
        /// thread but leaves the page open, so the user can authorize again.
        /// </summary>
        private async void HandleRedirected(object s, string url)
        {
            var dialogViewModel = new BusyDialogViewModel(null);
            DialogOverlay.ShowDialog(dialogViewModel);
            try
            {
                if (string.IsNullOrEmpty(url)) throw new Exception(_682);
                var returnedState = CommonHelper.GetValueFromQueryString(url, "state");
                // For example, with _state "abc1234", a URL containing state=abc1234 passes, while
                // a URL with no state yields null and fails.
                if (string.IsNullOrEmpty(_state) || !string.Equals(returnedState, _state, StringComparison.Ordinal))
                    throw new Exception(_682);
                // Returns the code, then the state, so a valid redirect usually hands [code,
                // state] to the exchange.
                var queryStrings = HandleAuthorizationRedirect(url);
                if (!queryStrings.HasAny()) throw new Exception(_682);
                await HandleAuthorizationRedirect(queryStrings);
                await dialogViewModel.Close(true);
                GoNextCommandExecute();
            }
            catch (Exception e)
            {
                await dialogViewModel.Close(true);
                GuiUtils.Invoke(() => DialogOverlay.ShowDialog(DialogsUtil.Error(e.Message, Loc.Get(_32008), null)));
            }
        }

        protected override Task OnClosing(System.ComponentModel.CancelEventArgs args)
        {
            AddAccountHttpHandler.Instance.OnOauthResponseReceived -= HandleRedirected;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The argument is the redirect URL. The ?? chain takes the first key that is present, not
        /// the first non-empty one; if that value is empty, no code is added. For example,
        /// ?access_token=T&amp;state=S yields ["T", "S"].
        /// </summary>
        private string[] HandleAuthorizationRedirect(string html)
        {
            var results = new List<string>();
            var onlyCode = CommonHelper.GetValueFromQueryString(html, "code") ??
                           CommonHelper.GetValueFromQueryString(html, "authorization_code") ??
                           CommonHelper.GetValueFromQueryString(html, "access_token");
            if (!string.IsNullOrEmpty(onlyCode)) results.Add(onlyCode);
            var state = CommonHelper.GetValueFromQueryString(html, "state");
            if (!string.IsNullOrEmpty(state)) results.Add(state);
            return results.ToArray();
        }

        protected async Task RetrieveAuthUrl()
        {
            // The account's API must implement IOAuthorization, or the cast throws.
            AuthUrl = await ((IOAuthorization)ApiProvider.GetApi(Account)).GetAuthorizationUrl(_state);
            // These notifications let the view show the URL, and the requery calls re-evaluate the
            // copy and authorize commands now that a URL exists.
            RaisePropertyChanged(() => AuthUrl);
            RaisePropertyChanged(() => IsAuthUrlRetrieved);
            GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested);
            AuthorizeCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Logs the failure with the provider name and rethrows, so HandleRedirected shows it to
        /// the user.
        /// </summary>
        private async Task HandleAuthorizationRedirect(string[] code)
        {
            try
            {
                await ((IOAuthorization)ApiProvider.GetApi(Account)).ExchangeAuthToken(code);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Failed to save account from OAuth redirect. | Provider: {ProviderName}", Account.ProviderDisplayName);
                throw;
            }
        }

        private void AuthorizeCommandExecute()
        {
            // Does nothing before the URL arrives. Shell execution opens the URL with the system's
            // default handler.
            if (AuthUrl == null) return;
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(AuthUrl) { UseShellExecute = true });
        }

        private void CopyToClipboardCommandExecute()
        {
            // Copies the URL on the UI thread, keeping it after exit and retrying up to 5 times,
            // 200 ms apart, if the clipboard is busy.
            GuiUtils.Invoke(() => { System.Windows.Forms.Clipboard.SetDataObject(AuthUrl, true, 5, 200); });
        }

        private bool CopyToClipboardCommandCanExecute()
        {
            return IsAuthUrlRetrieved;
        }

        /// <summary>
        /// True when this build's brand differs from the brand of the backend that performs
        /// authorization.
        /// </summary>
        public bool ShowSharedConnectorNotice =>
            !string.Equals(ServiceEndpoints.BrandName, ServiceEndpoints.FirstPartyAuthBackendBrandName, StringComparison.Ordinal);

        public string SharedConnectorTitle => Loc.Get(_30298, ServiceEndpoints.FirstPartyAuthBackendBrandName);

        public string SharedConnectorBody =>
            Loc.Get(_32004, ServiceEndpoints.FirstPartyAuthBackendBrandName, ServiceEndpoints.BrandName, Account.ProviderDisplayName);

        /// <summary>
        /// True when the provider's display name matches one of three string ids and the server
        /// configuration enables the warning flag paired with that id.
        /// </summary>
        public bool ShowAppValidationMessage =>
            (Account.ProviderDisplayName == _18780 && ServerConfiguration.Instance.ShowDropboxWarningMessage) ||
            (Account.ProviderDisplayName == _18779 && ServerConfiguration.Instance.ShowGoogleDriveWarningMessage) ||
            (Account.ProviderDisplayName == _18762 && ServerConfiguration.Instance.ShowOneDriveWarningMessage);

    }
}
