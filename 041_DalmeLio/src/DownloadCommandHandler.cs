/*
 * Runs a download launched by a verb: it prepares the UI dispatcher and services, then shows a
 * modal picker for cloud items. It copies the chosen items into a local folder taken from the
 * verb. The picker's view model is created lazily inside the dialog's factory and captured by the
 * closure, so it is only read after ShowDialog returns. The transfer is started but not awaited,
 * so Execute returns while the copy is still running.
 */
using System.Linq;
using Autofac;
using DalmeLio.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Models.CommandLineVerbs;
using DalmeLio.Transfers.Services;
using DalmeLio.ViewModels;
using DalmeLio.ViewModels.Browser;
using ContainerExtensions = DalmeLio.Core.Misc.ContainerExtensions;
using GalaSoft.MvvmLight.Threading;
using NeatView.Views;

public sealed partial class DownloadCommandHandler : AppStartup
{
    public DownloadCommandHandler()
    {
    }
    
    public override void Execute(LaunchVerb verb)
    {
        // Initialization comes first so that the dialog and anything it dispatches to the UI
        // thread have a dispatcher to use. The cast throws InvalidCastException if the verb is not
        // a DownloadVerb.
        DispatcherHelper.Initialize();
        InitializeServices();
        ExecuteVerb((DownloadVerb) verb);
    }

    private void ExecuteVerb(DownloadVerb verb )
    {
        var selectionMode = DalmeLio.Browser.Browser.ItemSelectionMode.MultipleUpload;
        SelectItemDialogViewModel viewModel = null;
        var dialog = new Dialog(new InitializationDialogViewModel(() =>
        {
            viewModel = ContainerExtensions.BuildUp(new SelectItemDialogViewModel(ContainerExtensions.BuildUp(new CloudBrowserViewModel(null, null)), selectionMode));
            return viewModel;
        })
        {
            InitDialogCallback = _ => {},
            EnsureAnyDownloadAccountExist = true
        });
        dialog.ShowDialog();

        // viewModel stays null if the factory never ran. Both that case and an empty selection end
        // the command with OperationCanceledException.
        var selectedItems = viewModel?.SelectedItems;
        if (selectedItems is null || !selectedItems.Any())
        {
            throw new System.OperationCanceledException();
        }

        var items = viewModel.SelectedItems.Select(ToFileEntry).ToList();

        // Trailing backslashes are removed before lookup, so "C:\Data\\" resolves as "C:\Data".
        var destinationFolder = ConnectionManagerProvider.GetConnectionManager(AccountsProvider.Instance.LocalAccount).GetItemByPath(verb.TargetPath.TrimEnd('\\'), true);
        var service = ContainerService.GetContainer().Resolve<ITransferService>();

        // OnTransferDone receives the finished task whether it succeeded, failed or was cancelled.
        service.StartNew(items, destinationFolder, false, null, false, null).ContinueWith(OnTransferDone);
    }
}
