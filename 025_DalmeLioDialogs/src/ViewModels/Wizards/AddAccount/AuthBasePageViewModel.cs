using System;
using System.Threading.Tasks;

using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;

using DalmeLio.Transfers;

using GalaSoft.MvvmLight;

using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels.Wizards.AddAccount
{
  public abstract class AuthBasePageViewModel : WizardPageDialogViewModel
  {
    #region IWizardPage implementation

    private readonly AddAccountWizardContext _wizard;

    private ConnectState _state;

    public enum ConnectState
    {
      NotSet,

      Connected,

      InProcess,

      Failed
    }

    private readonly bool _isEdit;

    /// <summary>
    /// Edit mode is fixed at construction from the concrete wizard context type.
    /// </summary>
    protected AuthBasePageViewModel(AddAccountWizardContext wizard)
    {
      _wizard = wizard;
      _isEdit = _wizard is EditAccountWizardContext;
    }

    protected AddAccountWizardContext Wizard => _wizard;

    public ConnectState State
    {
      get
      {
        return _state;
      }
      set
      {
        // Notifies only on an actual change to avoid redundant UI updates.
        if (_state != value)
        {
          _state = value;
          RaisePropertyChanged(() => State);
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether the wizard is operating in edit mode.
    /// </summary>
    /// <value>
    /// <c>true</c> if the wizard is operating in edit mode; otherwise, <c>false</c>.
    /// </value>
    protected bool IsEdit => _isEdit;

    /// <summary>
    /// Gets a value indicating whether this instance is not in edit mode.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is not in edit mode; otherwise, <c>false</c>.
    /// </value>
    public bool IsAdd => !IsEdit;

    /// <summary>
    /// Gets the account associated with this wizard page.
    /// </summary>
    /// <value>
    /// The account defined by the wizard, or the newly created one.
    /// </value>
    public abstract AccountBase Account { get; }

    /// <summary>Gets the overlay used to show sub-dialogs of this page.</summary>
    protected abstract SubDialogOverlay DialogOverlay { get; }

    /// <summary>Gets the small logo of the service shown in the icon part of the wizard.</summary>
    public override object Icon
    {
      get
      {
        return _wizard.ServiceAccount.SmallLogoResourcePath;
      }
    }

    #endregion

    /// <summary>
    /// Saves edit changes and closes the dialog (usable across multiple pages)
    /// </summary>
    protected Task SaveEditChangesAndClose()
    {
      try
      {
        // In add mode nothing is saved here; the method just returns.
        if (!(_wizard is EditAccountWizardContext editWizard))
          return Task.CompletedTask;

        // The original account is replaced in place before caches are cleared, so the cleared
        // entries are rebuilt from the new account's values.
        AccountsProvider.Instance.Replace(editWizard.OriginalAccount, Account);

        // force provider cache to reinstantiate internal api
        ApiProvider.RemoveCachedApi(Account);

        // force provider cache to reinstantiate transferApi for new account values
        TransferApiProvider.RemoveCachedTransferApi(Account);

        // force provider cache to reinstantiate ConnectionManager for new credentials
        ConnectionManagerProvider.RemoveCachedConnectionManager(Account);

        // CloseDialog is not awaited, so the returned task completes before the dialog has closed.
        CloseDialog(true);
      }
      catch (Exception)
      {
        DialogOverlay.ShowDialog(DialogsUtil
          .Error(null, StringResolver.Lookup(-121457532), StringResolver.Lookup(-121457512)));
      }

      return Task.CompletedTask;
    }
  }
}
