/*
 * Creates a new file through an app: asks for a name, initializes the app against the parent
 * folder, creates the file and opens it. All steps run in OnOpen, updating the status text as they
 * go. Between steps, a check throws OperationCanceledException if the dialog has been closed, so
 * closing midway stops the later steps. The prompt proposes a name that does not clash with the
 * browser's current items. Its action does nothing because the caller reads the chosen name back
 * itself.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.ViewModels;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;

namespace DalmeLio.Apps.ViewModels;

public class CreateFileDialogViewModel : AppDialogViewModel
{
    private readonly BrowserItemViewModel _parentFolder;
    private readonly BrowserViewModel _browser;
    private string _fileName;

    public CreateFileDialogViewModel(AppBase app, string fileName, BrowserItemViewModel parentFolder, BrowserViewModel browser) : base(app)
    {
        _parentFolder = parentFolder;
        _browser = browser;
        _fileName = fileName;
    }

    public override string Title => "New file";

    protected override async Task OnOpen()
    {
        var dialog = new CreateFilePromptNameDialogViewModel(_fileName, _parentFolder, _browser);
        await SubDialogOverlay.ShowDialog(dialog);
        
        // Dismissing the name prompt cancels the whole operation.
        if (!dialog.DialogResult)
            throw new OperationCanceledException();
        
        _fileName = dialog.Text;

        // An empty name ends without creating a file and without an exception.
        if (string.IsNullOrEmpty(_fileName))
            return;

        Status = Loc.Get("StatusCheckingApp");

        if (!IsDialogOpen)
            throw new OperationCanceledException();

        await App.Init(_parentFolder.Model);

        Status = "Creating file "+_fileName+"...";
        if (!IsDialogOpen)
            throw new OperationCanceledException();
        FileEntryBase f = await App.CreateFile(_fileName);

        Status = "Finished!";
        if (!IsDialogOpen)
            throw new OperationCanceledException();
        await App.Open(f);
    }
}

public class CreateFilePromptNameDialogViewModel : UniqueItemNamePromptDialogViewModel
{
    public CreateFilePromptNameDialogViewModel(string fileName, BrowserItemViewModel parentFolder, BrowserViewModel browser) : base(parentFolder, browser)
    {
        // The suggested name starts from the given file name and is compared against the models of
        // the items currently shown in the browser.
        Text = GetValidNameForNewItem(fileName, false, browser.Content.Items?.Select(i => i.Model).ToList());
    }

    public override string Header => Loc.Get("FileNameHeader");

    public override string Title => Loc.Get("Save");

    protected override Task OnAction()
    {
        return Task.CompletedTask;
    }
}
