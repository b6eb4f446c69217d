/*
 * Asks the user for the file name of a download from a URL. It proposes a name derived from the
 * given one, checked against the models currently listed in the browser with duplicates allowed.
 */
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.ViewModels;
using DalmeLio.Core.Localization;
using NeatView.Controls;

namespace DalmeLio.Dialogs.ViewModels;

public class RenameUrlUploadViewModel : UniqueItemNamePromptDialogViewModel
{
    public RenameUrlUploadViewModel(BrowserItemViewModel parent, BrowserViewModel browser, string name) : base(parent,
        browser)
    {
        Text = GetValidNameForNewItem(name, allowDuplicate: true,
            browser.Content.Items.Select(i => i.Model).ToList());
    }

    public override string Header => Loc.Get("adding_file_from_url");

    protected override Task OnAction()
    {
        StatusMessage = Loc.Get("uploading_file_from_url");
        // Performs no upload itself: it sets the status text and closes the dialog with a true
        // result.
        return CloseDialog(true);
    }

    public override string Title => Loc.Get("file_name");
    public override object Icon => FlatIcon.Get("fi-br-i-cursor-text");
}
