/*
 * Base wizard page for accounts that sign in with a username and password, used both to add and to
 * edit an account. A connection test runs on a background task. It starts from the Test command,
 * from the Return key, or on its own in add mode when a ServerLink was given. The test's result is
 * stored in State, and State decides whether GoNextCommand can run. Derived pages plug in through
 * SetServerLink, SetInitialPropsOnEdit, OnCanTestConnection and TestConnection. OnLoaded
 * subscribes to the control's PreviewKeyDown and OnClosing unsubscribes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog;

namespace DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;

public abstract class PasswordAuthPageViewModel : AuthBasePageViewModel
{
    private SecureString _password;
    private string _userName;
    protected PasswordBox PasswordBox;
    private CancellationTokenSource _cancel;
    private IWizardPage _nextPage;
    private RelayCommand _goNext;
    private readonly ICommand _testConnectionCommand;
    private readonly ICommand _stopConnectionCommand;
    private readonly SubDialogOverlay _subDialogOverlay;

    protected PasswordAuthPageViewModel(AddAccountWizardContext wizard)
        : base(wizard)
    {
        GoNextCommand = new RelayCommand(this.GoNext, CanGoNext);
        _testConnectionCommand = new DelegateCommand(TestConnectionCommandExec, OnCanTestConnection);
        _stopConnectionCommand = new DelegateCommand(OnStopConnectionCommand, null);
    }

    public override string Title
    {
        get { return Loc.Get("Login"); }
    }

    public string Prompt
    {
        get { return Loc.Get("LoginCredentials", Wizard.ServiceAccount.ProviderDisplayName); }
    }

    /// <summary>
    /// Every read writes the trimmed username and the plain-text password onto the wizard's service
    /// account, so a test or save always uses the current input. The cast throws if that account is
    /// not a PasswordAuthAccountBase.
    /// </summary>
    public override AccountBase Account
    {
        get
        {
            var account = (PasswordAuthAccountBase)Wizard.ServiceAccount;
            account.Username = Username?.Trim();
            account.Password = DalmeLio.Core.Misc.StringExtenders.SecureStringToString(SecurePassword);
            return account;
        }
    }

    public override IWizardPage NextPage
    {
        get { return _nextPage; }
        set { _nextPage = value; }
    }

    public RelayCommand GoNextCommand
    {
        get { return _goNext; }
        set { _goNext = value; }
    }

    public ICommand PasswordBoxLoaded
    {
        // Every read returns a new command. The view's loaded event passes in the PasswordBox,
        // which is then kept in the protected field for derived pages.
        get { return new DelegateCommand<RoutedEventArgs>(PasswordControlLoaded, null); }
    }

    public ICommand TestConnectionCommand
    {
        get { return _testConnectionCommand; }
    }

    public ICommand StopConnectionCommand
    {
        get { return _stopConnectionCommand; }
    }

    protected override SubDialogOverlay DialogOverlay
    {
        get { return _subDialogOverlay; }
    }

    public override System.Collections.Generic.List<NeatView.Misc.MenuItem> Buttons
    {
        get
        {
            var buttons = new System.Collections.Generic.List<NeatView.Misc.MenuItem>();
            // Add mode shows Next and edit mode shows a primary-coloured Save. Both run
            // GoNextCommand.
            if (IsAdd)
            {
                buttons.Add(MenuItemFactory.Create(Loc.Get("Next"), (ICommand)GoNextCommand, null));
            }
            else
            {
                var btn = MenuItemFactory.Create(Loc.Get("Save"), (ICommand)GoNextCommand, null);
                btn.SetValue(NeatView.Extent.ButtonExtensions.ButtonColorProperty, NeatView.Enum.ButtonColor.Primary);
                buttons.Add(btn);
            }

            return buttons;
        }
    }

    public string Username
    {
        get { return _userName; }
        set
        {
            if (_userName != value)
            {
                _userName = value;
                RaisePropertyChanged(() => Username);
            }
        }
    }

    /// <summary>
    /// The setter raises a change even when the same instance is assigned again. The change does
    /// not reset State, as the RaisePropertyChanged override shows.
    /// </summary>
    public SecureString SecurePassword
    {
        get { return _password; }
        set
        {
            _password = value;
            RaisePropertyChanged(() => SecurePassword);
        }
    }

    private async void GoNext()
    {
        // In add mode the save page is set as NextPage before this page closes with true. In edit
        // mode the changes are saved and the dialog closes at once.
        if (IsAdd)
        {
            NextPage = new SavePageViewModel(Wizard);
            await CloseDialog(true);
        }
        else
        {
            await SaveEditChangesAndClose();
        }
    }

    protected virtual async Task TestConnection(CancellationToken cancellationTokenToken)
    {
        try
        {
            // The cached API is removed first, so GetApi builds a new one from the credentials
            // Account has just written, not from earlier input.
            ApiProvider.RemoveCachedApi(Account);
            await ((IPasswordAuthorization)ApiProvider.GetApi(Account)).TestConnection();
        }
        finally
        {
            // Cancellation is checked only after the test returns or throws. Because the check
            // sits in finally, a stopped test always ends in OperationCanceledException, and that
            // replaces any other exception the test threw.
            cancellationTokenToken.ThrowIfCancellationRequested();
        }
    }

    private async Task ConnectionInNewTread()
    {
        // Each run gets a new token source, so Stop cancels only the latest test.
        _cancel = new CancellationTokenSource();
        IsBusy = true;
        CommandManager.InvalidateRequerySuggested();
        try
        {
            State = ConnectState.InProcess;
            await Task.Delay(5);
            await Task.Run(() => this.TestConnection(_cancel.Token));
            State = ConnectState.Connected;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exp)
        {
            // Every failure except cancellation is classified. Its message is shown in the overlay
            // on the UI thread. Reportable failures are logged as errors and all others as
            // information with their kind, and State becomes Failed.
            ConnectionFailure failure = ConnectionFailureClassifier.Classify(exp);
            string failureTitle = StringResolver.Lookup(-121458369)
                                  + (Wizard.ServiceAccount?.ProviderDisplayName ?? "unknown");
            GuiUtils.Invoke(() =>
                DialogOverlay.ShowNotificationMessage(failureTitle, failure.Message), true);

            if (failure.IsReportable)
            {
                Log.Error(exp, "Failed to connect to service provider {ProviderName}", failureTitle);
            }
            else
            {
                Log.Information(
                    "Connection check for {ProviderName} did not complete ({FailureKind}): {Reason}",
                    failureTitle, failure.Kind, exp.Message);
            }

            State = ConnectState.Failed;
        }
        finally
        {
            // Whatever the outcome, busy is cleared and command state is queried again, so the
            // Test and Next buttons refresh.
            IsBusy = false;
            CommandManager.InvalidateRequerySuggested();
            CommandManager.InvalidateRequerySuggested();
            this.GoNextCommand.RaiseCanExecuteChanged();
        }
    }

    private void PasswordControlLoaded(RoutedEventArgs obj)
    {
        PasswordBox = (PasswordBox)obj.OriginalSource;
    }

    public string ServerLink { get; set; }

    protected override Task OnLoaded()
    {
        // In edit mode the derived page fills its fields from the stored account.
        if (IsEdit)
        {
            SetInitialPropsOnEdit(Wizard.ServiceAccount as PasswordAuthAccountBase);
        }

        ((UIElement)Control).PreviewKeyDown += on_UserControl_PreviewKeyDown;
        // A ServerLink is used once. It is applied and then cleared, so a later load does not
        // repeat it, and a test starts on its own if OnCanTestConnection allows it.
        if (IsAdd && !string.IsNullOrEmpty(ServerLink))
        {
            SetServerLink(ServerLink);
            ServerLink = null;
            if (OnCanTestConnection())
            {
                ConnectionInNewTread();
            }

        }
        return base.OnLoaded();
    }

    protected virtual void SetServerLink(string link)
    {
    }

    protected override Task OnClosing(CancelEventArgs args)
    {
        ((UIElement)Control).PreviewKeyDown -= on_UserControl_PreviewKeyDown;
        return base.OnClosing(args);
    }

    private void on_UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Return uses the same guard as the Test command, so a second test cannot start while one
        // is busy.
        if (e.Key == Key.Return && OnCanTestConnection())
        {
            ConnectionInNewTread();
        }
    }

    protected virtual void SetInitialPropsOnEdit(PasswordAuthAccountBase account)
    {
    }

    /// <summary>
    /// Changes to anything except the credentials (and the test's own State and IsBusy) reset State
    /// to NotSet, so a new test is needed before Next in add mode.
    /// </summary>
    public override void RaisePropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.RaisePropertyChanged(propertyName);
        // Username and SecurePassword changes keep State, so an earlier Connected result survives
        // credential edits. A change to any other property, for example one a derived page raises
        // for a server address, sets NotSet. In add mode that disables Next until the test is run
        // again.
        if (propertyName != "SecurePassword" && propertyName != "Username" && propertyName != nameof(State) && propertyName != nameof(IsBusy))
        {
            State = ConnectState.NotSet;
            GoNextCommand.RaiseCanExecuteChanged();
        }
    }

    private bool CanGoNext()
    {
        // Connected allows Next in both modes. Edit mode also allows NotSet or Failed, so changes
        // can be saved without a successful test. InProcess blocks both modes; for example, add
        // mode with Failed gives false.
        bool result = this.State == ConnectState.Connected;
         if (!result)
         {
             result = this.IsEdit && (this.State == ConnectState.NotSet || this.State == ConnectState.Failed);
         }


         return result;
    }

    protected virtual bool OnCanTestConnection()
    {
        return !this.IsBusy;
    }

    private void OnStopConnectionCommand()
    {
        // Busy and State are reset at once, before cancelling. The running test then ends in
        // OperationCanceledException, which is caught silently, so State stays NotSet.
        IsBusy = false;
        State = ConnectState.NotSet;
        _cancel?.Cancel();
    }

    private void TestConnectionCommandExec()
    {
        this.ConnectionInNewTread();
    }
}
