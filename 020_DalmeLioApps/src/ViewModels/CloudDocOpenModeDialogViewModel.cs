/*
 * Lets the user pick an open mode for a cloud document. Each of the two choice commands stores its
 * mode in Result and then closes the dialog with true, while cancel closes with false and leaves
 * Result null. Remember is a bound flag that this class does not act on, so any use of it happens
 * after the dialog closes.
 */
using System.Windows.Input;
using DalmeLio.Apps.Views;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using GalaSoft.MvvmLight;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Apps.ViewModels;

/// <summary>
/// Asks how a cloud document should be opened: by signing in,
/// through a public link, or not at all.
/// Bound to <see cref="CloudDocOpenModeDialog"/>.
/// </summary>
public class CloudDocOpenModeDialogViewModel : DialogViewModel<CloudDocOpenModeDialog>
{
	private readonly string _providerName;
	private readonly string _accountTitle;
	private readonly string _accountLogo;
	private bool _remember;
	private DocEditOpenMode? _result;

	public CloudDocOpenModeDialogViewModel(string providerName, string accountTitle, string accountLogo)
	{
		_providerName = providerName;
		_accountTitle = accountTitle;
		_accountLogo = accountLogo;
	}

	public string Header => Loc.Get("I18N_OPEN_CLOUD_DOC_HEADER", _providerName);
	/// <summary>
	/// Falls back to the provider name when the account title is null, empty or whitespace only.
	/// </summary>
	public string AccountName => string.IsNullOrWhiteSpace(_accountTitle) ? _providerName : _accountTitle;
	public string AccountLogo => _accountLogo;
	public string SignInDescription => Loc.Get("I18N_OPEN_CLOUD_DOC_SIGN_IN_DESCRIPTION", _providerName);
	public string PublicLinkDescription => Loc.Get("I18N_OPEN_CLOUD_DOC_PUBLIC_LINK_DESCRIPTION");

	public bool Remember
	{
		get => _remember;
		set
		{
			_remember = value;
			RaisePropertyChanged(() => Remember);
		}
	}

	/// <summary>
	/// Stays null unless SignInCommand or PublicLinkCommand ran, so a null after closing means no
	/// mode was chosen.
	/// </summary>
	public DocEditOpenMode? Result
	{
		get => _result;
		private set => _result = value;
	}

	/// <summary>
	/// Sign-in maps to the Browser mode; each read of these properties builds a new command object.
	/// </summary>
	public ICommand SignInCommand => new DelegateCommand(() => Choose(DocEditOpenMode.Browser));
	public ICommand PublicLinkCommand => new DelegateCommand(() => Choose(DocEditOpenMode.PublicLink));
	public ICommand CancelCommand => new DelegateCommand(() => Cancel());

	private void Choose(DocEditOpenMode mode)
	{
		Result = mode;
		// Result is set first so it is already in place when the close finishes; the close task is
		// not awaited.
		_ = CloseDialog(true);
	}

	private void Cancel()
	{
		_ = CloseDialog(false);
	}
}
