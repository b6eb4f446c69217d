/*
 * Prompts for a new folder name in the browser and creates the folder through the connection
 * manager of the parent's account. The constructor proposes a default name from the same resolved
 * text used as the title, checked against the models in the current listing.
 */
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.ViewModels;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using NeatView.Controls;

namespace DalmeLio.Dialogs.ViewModels;

public class CreateDirectoryViewModel : UniqueItemNamePromptDialogViewModel
{
	private FileEntryBase result;

	public override string Header => Loc.Get(StringResolver.Lookup(-121470066));

	public override string Title => Loc.Get(StringResolver.Lookup(-121469973));

	public override object Icon => FlatIcon.Get(StringResolver.Lookup(-121470027));

	public FileEntryBase Result
	{
		get
		{
			return result;
		}
		private set
		{
			result = value;
		}
	}

	public CreateDirectoryViewModel(BrowserItemViewModel parent, BrowserViewModel browser)
		: base(parent, browser)
	{
		base.Text = GetValidNameForNewItem(Loc.Get(StringResolver.Lookup(-121469973)), isFolder: true, browser.Content.Items.Select((BrowserItemViewModel item) => item.Model).ToList());
	}

	protected override async Task OnAction()
	{
		base.StatusMessage = Loc.Get(StringResolver.Lookup(-121469993));
		// The status text is set before the creation call is awaited. The created entry is kept in
		// Result for the caller.
		Result = await ConnectionManagerProvider.GetConnectionManager(base.Parent.Account).CreateDirectory(base.Text, base.Parent.Model);
	}
}
