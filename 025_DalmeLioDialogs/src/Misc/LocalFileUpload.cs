using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Services;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Transfers.Services;
using NeatView.Controls;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.Misc;

/// <summary>
/// Upload of one local file (a screenshot or a screen recording) into a folder the user picks in
/// any account.
/// </summary>
public static class LocalFileUpload
{
    /// <summary>
    /// Shows a folder picker on <paramref name="overlay"/> and, once a folder is confirmed, starts
    /// the copy of the file into it through the transfer service. Returns false when the picker
    /// was cancelled.
    /// </summary>
    public static async Task<bool> UploadAsync(string filePath, IBrowserViewModelService browserService,
                                               ITransferService transferService, SubDialogOverlay overlay)
    {
        var browser = browserService.CreateInstance(null);
        var picker = new SelectItemDialogViewModel(browser,
            ItemSelectionMode.Directories | ItemSelectionMode.DisableMultiSelect, Loc.Get("upload")).BuildUp();
        await overlay.ShowDialog(new TitledDialogViewModel(picker));

        if (!picker.DialogResult)
            return false;

        // A picked folder wins; with none picked, the folder the picker was showing is the target.
        FileEntryBase target = picker.SelectedItems?.FirstOrDefault(i => i.IsDirectory)?.Model
                               ?? picker.CurrentFolder?.Model;
        if (target == null)
            return false;

        List<FileEntryBase> sources = Utils.ConvertItemsFromFilePaths(new[] { filePath });
        await transferService.StartNew(sources, target);
        return true;
    }
}
