using System.Linq;
using DalmeLio.Browser.Browser;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels
{
	public partial class CliCommandBuilderDialogViewModel
	{
		/// <summary>
		/// Lets the user pick a file or folder in any account for a storage path argument and puts
		/// the reference the CLI parses into the field.
		/// </summary>
		async void FindFileArgument(CliArgFieldViewModel fieldArgument)
		{
			try
			{
				var browser = BrowserViewModelService.CreateInstance(null);
				var picker = new SelectItemDialogViewModel(browser,
					ItemSelectionMode.Files | ItemSelectionMode.ShowFiles | ItemSelectionMode.Directories | ItemSelectionMode.DisableMultiSelect,
					Loc.Get(nameof(DalmeLio.Dialogs.Strings.SelectFile))).BuildUp();
				await Dialog.subDialogOverlay.ShowDialog(new TitledDialogViewModel(picker));
				if (!picker.DialogResult)
					return;

				var item = picker.SelectedItems?.FirstOrDefault() ?? picker.CurrentFolder;
				if (item == null)
					return;

				fieldArgument.Value = BuildReferenceForCliArgument(item.Account, item.Model, false);
			}
			catch { }
		}
	}
}
