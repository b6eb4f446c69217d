using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using DalmeLio.Browser.Browser;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Models.CommandLineVerbs;
using DalmeLio.Transfers.Services;
using DalmeLio.ViewModels;
using DalmeLio.ViewModels.Browser;
using NeatView.Views;
using ContainerExtensions = DalmeLio.Core.Misc.ContainerExtensions;

public sealed partial class UploadLaunchHandler
{
    /// <summary>
    /// "upload --files ... / --files-list ...": the user picks the target folder in an upload
    /// account, then the local files are copied there. The launch has no main window: the program
    /// ends when the transfer is over, or at once when the pick is cancelled.
    /// </summary>
    private void ProcessUploadVerb(UploadVerb verb)
    {
        Global.IsTestMode = verb.TestMode;

        var files = LoadStringList(verb.Files, verb.FilesList);
        if (files.Count == 0)
        {
            throw new OperationCanceledException();
        }

        SelectItemDialogViewModel picker = null;
        var dialog = new Dialog(new InitializationDialogViewModel(() =>
        {
            picker = ContainerExtensions.BuildUp(new SelectItemDialogViewModel(
                ContainerExtensions.BuildUp(new CloudBrowserViewModel(null, null)),
                ItemSelectionMode.Directories | ItemSelectionMode.DisableMultiSelect));
            return picker;
        })
        {
            InitDialogCallback = _ => { },
            EnsureAnyUploadAccountExist = true
        });
        dialog.ShowDialog();

        // A picked folder wins; with none picked, the folder the picker was showing is the target.
        FileEntryBase target = picker?.SelectedItems?.FirstOrDefault(i => i.IsDirectory)?.Model
                               ?? (picker?.SelectedItems != null ? picker.CurrentFolder?.Model : null);
        if (target == null)
        {
            throw new OperationCanceledException();
        }

        List<FileEntryBase> sources = Utils.ConvertItemsFromFilePaths(files);
        var service = ContainerService.GetContainer().Resolve<ITransferService>();
        service.StartNew(sources, target, false, null, false, null).ContinueWith(t =>
        {
            if (t.IsFaulted)
            {
                Serilog.Log.Error(t.Exception, "Upload from the command line failed");
            }

            NeatView.Misc.GuiUtils.Invoke(ShutdownApplication, false);
        });
    }
}
