/*
 * Offers two ways to refer to a storage item from the command line and copies the chosen one to
 * the clipboard. The path form is always built, while the ID form is built only when the account's
 * API supports ID references and the item has a non-empty ID. Whether the ID form exists decides
 * which form is marked recommended. Either copy command writes its text and closes the dialog with
 * a true result.
 */
using System.Windows;
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Dialogs.Misc;
using DalmeLio.Dialogs.Views;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels;

public class CopyCliReferenceDialogViewModel : DialogViewModel<CopyCliReferenceDialog>
{
	private readonly string pathReference;

	private readonly string idReference;

	public string PathReference => pathReference;

	public string IdReference => idReference;

	public bool HasIdReference => IdReference != null;

	public bool PathIsRecommended => !HasIdReference;

	public ICommand CopyPathCommand => new DelegateCommand(delegate
	{
		CopyAndClose(PathReference);
	});

	public ICommand CopyIdCommand => new DelegateCommand(delegate
	{
		CopyAndClose(IdReference);
	});

	public CopyCliReferenceDialogViewModel(AccountBase account, FileEntryBase item)
	{
		pathReference = CliReferenceSlug.BuildReference(account, item.FullName);
		if (ApiProvider.GetApi(account).SupportsItemIdReference && !string.IsNullOrEmpty(item.ID))
		{
			idReference = CliReferenceSlug.BuildIdReference(account, item.ID);
		}
	}

	private void CopyAndClose(string text)
	{
		Clipboard.SetText(text);
		CloseDialog(result: true);
	}
}
