/*
 * Overrides the base transfer service so each copy or move runs behind a dialog. StartNew wraps
 * the items in a Transfer and gives it a view model. It shows the dialog on the UI thread and
 * awaits a task that completes with the transfer's state when the view model raises Finished.
 * UploadFromLocalPc resolves Windows paths into entries of the local account and then goes through
 * StartNew.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.Transfers;
using DalmeLio.Transfers.GUI.ViewModels;
using NeatView.Misc;
using NeatView.Views;

namespace DalmeLio.Transfers.GUI.Services.Implementation
{
    public class TransferService : DalmeLio.Transfers.Services.Implementation.TransferService
    {
        private readonly ISettingsService _settingsService;

        public TransferService(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public override async Task<TransferState> StartNew(List<FileEntryBase> items,
            FileEntryBase destinationFolder, bool isMove = false)
        {
            var settings = _settingsService.GetSettings<SettingsTransfers>();

            var transfer = new Transfer(items, destinationFolder,
                isMove ? TransferType.Move : TransferType.Copy);

            var viewModel = ContainerExtensions.BuildUp(new TransferDialogViewModel(transfer), false);
            // The completion source turns the Finished event into the awaited result; TrySetResult
            // ignores any later raise of the event.
            var tcs = new TaskCompletionSource<TransferState>();
            // Only the first item decides the source folder, so items must not be empty, because
            // First throws on an empty list.
            viewModel.SourceFolder = GetSourceFolder(items.First());
            // The dialog must be created on the UI thread. Its view model starts the transfer once
            // loaded, Finished completes the task, and the dialog is then closed with the state's name.
            GuiUtils.Invoke(() =>
            {
                var dialog = new Dialog(viewModel);
                viewModel.Finished += (s, e) => tcs.TrySetResult(transfer.State);

                tcs.Task.ContinueWith(t => { dialog.Close(t.Result.ToString()); });
                dialog.Show();
            });
            return await tcs.Task;
        }

        public override Task<TransferState> UploadFromLocalPc(IEnumerable<string> paths,
            FileEntryBase destinationFolder)
        {
            // Every path is resolved through the connection manager of the local account.
            var connectionManager = ConnectionManagerProvider.GetConnectionManager(AccountsProvider.Instance.LocalAccount);
            var files = new List<FileEntryBase>();

            foreach (var path in paths)
            {
                var converted = CommonHelper.ConvertWindowsPathToUnixPath(path);
                // A path that exists as a directory on disk is looked up as a folder; any other
                // path, a missing one included, is looked up as a file.
                var fileEntryBase = connectionManager.GetItemByPath(converted, System.IO.Directory.Exists(path));
                files.Add(fileEntryBase);
            }

            // Uploads are always copies because isMove keeps its default of false.
            return StartNew(files, destinationFolder);
        }
    }
}
