/*
 * A WPF view model for the transfer progress dialog, which shows one Transfer's progress and lets
 * the user act on it. The constructor subscribes to four transfer events, and each handler raises
 * change notifications for the computed properties that depend on that event. OnLoaded assigns a
 * DialogResolver, then starts the transfer on the thread pool and resolves the source folder in
 * the background. Display text is built on every read from the current TransferState. CleanUp
 * raises Finished, either after certain state changes or when the dialog closes.
 */
using GalaSoft.MvvmLight;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Notifications;
using DalmeLio.Core.Services;
using DalmeLio.Requests.Notifications.Files;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.Transfers.EventArgs;
using DalmeLio.Transfers.GUI.Views;
using DalmeLio.Transfers.Transfers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using FileEntry = DalmeLio.Core.Models.FileEntryBase;

namespace DalmeLio.Transfers.GUI.ViewModels
{
    public sealed class TransferDialogViewModel : DialogViewModel<TransfersDialog>
    {
        /// <summary>
        /// The transfer this dialog shows. Nearly every property reads it live, so values are never
        /// cached here.
        /// </summary>
        private readonly Transfer _transfer;
        /// <summary>
        /// Fed the transferred byte total on each progress update and reset when the transfer
        /// enters Transferring; SpeedText reads its BytesPerSecond.
        /// </summary>
        private readonly TransferSpeedSampler _speedSampler = new();
        /// <summary>
        /// Set by CleanUp. OnClosing reads it so that closing does not raise Finished again after a
        /// state change has already raised it.
        /// </summary>
        private bool _isResolverLoaded;

        public TransferDialogViewModel(Transfer transfer)
        {
            // These subscriptions are the only path by which transfer changes reach the bindings.
            _transfer = transfer;
            _transfer.StateChanged += OnTransferStateChanged;
            _transfer.ItemsDiscovered += OnTransferItemsDiscovered;
            _transfer.ProgressUpdated += OnTransferProgressUpdated;
            _transfer.ItemStateChanged += OnTransferItemStateChanged;
        }

        public ITriggerService TriggerService { get; set; }

        public event EventHandler Finished;

        /// <summary>
        /// Names of the files in flight. BuildActiveFilesDescription evaluates this twice, once for
        /// Any and once for Join.
        /// </summary>
        private IEnumerable<String> GetActiveFilesSource()
        {
            return _transfer.ActiveFiles.Select(x => x.FileItem.Name);
        }

        public IEnumerable<TransferFile> FailedFiles => _transfer.GetFailedItems();

        public override Object Icon => FlatIcon.Get(UiTheme.IconOutboundTransfer);


        public override String Title => Loc.Get("transfer_progress");

        public Int32 FailedFilesCount => _transfer.FailedFilesCount;
        /// <summary>
        /// True only when the content item exists and its type is File. A null item or a folder
        /// gives false.
        /// </summary>
        public Boolean IsSingleFileTransfer => _transfer.Content.Item is { Type: StorageEntryType.File };

        public FileEntry Item
        {
            get
            {
                // While compressing or decrypting, the intermediate file is shown instead of the
                // content item. These reads use null-conditional access, so they may return null.
                if (State == TransferState.Compressing) return _transfer.Compressor?.ZipFileItem;
                if (State == TransferState.Decrypting) return _transfer.Decryptor?.DecryptedFileItem;
                return _transfer.Content.Item;
            }
        }

        public TransferState State => _transfer.State;

        public Boolean IsDetailedView { get; set; }

        private Int64 GetItemsCount()
        {
            return _transfer.FilesCount;
        }

        /// <summary>
        ///     overview description (e.g. Transfering 9 Items)
        /// </summary>
        public String TransferDescription => BuildTransferDescription();

        /// <summary>
        ///     details transfer description
        /// </summary>
        public String RemainingItemsDescription => BuildRemainingItemsDescription();

        public String ActiveFilesDescription => BuildActiveFilesDescription();

        public FileEntry SourceFolder { get; internal set; }

        public FileEntry DestinationFolder => _transfer.DestinationFolder;

        /// <summary>
        /// Picks the progress value that matches the current phase and falls back to the overall
        /// transfer progress in every other state.
        /// </summary>
        public Single CurrentProgress
        {
            get
            {
                var progress = _transfer.CurrentProgress;
                if (State == TransferState.DownloadingForCompression)
                {
                    progress = _transfer.Compressor.DownloadProgress;
                }
                else if (State == TransferState.Compressing)
                {
                    progress = _transfer.Compressor.CompressionProgress;
                }
                else if (State == TransferState.Decrypting)
                {
                    progress = _transfer.Decryptor.DecryptionProgress;
                }

                // A NaN progress, for example before any totals are known, is shown as 0.
                return Single.IsNaN(progress) ? 0 : progress;
            }
        }

        public String DisplayState => BuildDisplayState();

        public String SpeedText => BuildSpeedText();

        /// <summary>
        /// Each getter returns a new DelegateCommand on every read.
        /// </summary>
        public ICommand RetryFailedItems => new DelegateCommand(OnRetryFailedItems);
        public ICommand OpenFileOnDoubleClickCommand => new DelegateCommand(OpenFileOnDoubleClick);
        public ICommand ShowResultItemsCommand => new DelegateCommand(OnShowResultItems);
        public ICommand ShowFailedItemsDetails => new DelegateCommand(OnShowFailedItemsDetails);
        public ICommand ShowErrorDetailsCommand => new DelegateCommand(OnShowErrorDetails);
        public ICommand OpenSourceFolderCommand => new DelegateCommand(OnOpenSourceFolder, CanOpenSourceFolder);
        public ICommand OpenDestinationFolderCommand => new DelegateCommand(OnOpenDestinationFolder);
        public ICommand TriggerDetailedView => new DelegateCommand(OnTriggerDetailedView);
        public ICommand ToggleCommand => new DelegateCommand(OnToggle, CanToggle);

        public Boolean IsQuickShareUpload { get; set; }
        public String DescriptionOverride { get; set; }

        private void LoadResolver()
        {
            // Fire-and-forget: Start runs on the thread pool, and its result and any exception are
            // not observed here.
            _ = Task.Run(_transfer.Start);
        }

        /// <summary>
        /// The summary text override applies only at load. A quick-share upload takes precedence
        /// over DescriptionOverride.
        /// </summary>
        protected override Task OnLoaded()
        {
            _ = Task.Run(LoaderSourceFolder);

            if (IsQuickShareUpload)
            {
                Dialog.SummaryText.Text = Loc.Get(TransferLocKeys.CheckingContacts);
            }
            else if (!String.IsNullOrEmpty(DescriptionOverride))
            {
                Dialog.SummaryText.Text = DescriptionOverride;
            }

            var dialog = Dialog.TransfersOverlay;
            // The resolver is assigned before LoadResolver starts the transfer, so the transfer
            // already has it when Start runs.
            _transfer.Resolver = new DialogResolver(dialog, _transfer);
            LoadResolver();
            return Task.CompletedTask;
        }

        private void LoaderSourceFolder()
        {
            // Runs on the thread pool and uses the first original item. CanOpenSourceFolder stays
            // false until this sets SourceFolder.
            SourceFolder = BuildFileEntryReference(_transfer.OriginalItems.First());
            RaisePropertyChanged(() => SourceFolder);
        }

        private static FileEntry BuildFileEntryReference(FileEntry fileEntry)
        {
            // Items under the archive identifier have no real parent folder. A DummyFileEntry
            // carrying a localized name stands in for one, and OpenFolder and OpenResultFolder
            // ignore it.
            if (fileEntry.FullName.StartsWith(SpecialFolders.ArchiveIdentifier))
            {
                return new DummyFileEntry { Name = Loc.Get(TransferLocKeys.VirtualDownloadToArchiveFolder) };
            }

            // Otherwise the parent path is resolved through the connection manager of the item's
            // own account.
            var account = AccountsProvider.Instance.Get(fileEntry.AccountId);
            var parentLocation = CommonHelper.GetParent(fileEntry.FullName);
            var connectionManager = ConnectionManagerProvider.GetConnectionManager(account);
            return connectionManager.GetItemByPath(parentLocation, true);
        }

        protected override Task OnClosing(CancelEventArgs args)
        {
            // Stop is always called on close. Finished is raised here only if no earlier state
            // change has already called CleanUp.
            _transfer.Stop();
            if (!_isResolverLoaded)
            {
                CleanUp();
            }

            return Task.CompletedTask;
        }

        private String BuildActiveFilesDescription()
        {
            // With no active files, the fixed text "active_files" is returned instead of an empty
            // string.
            if (!GetActiveFilesSource().Any()) return "active_files";
            return String.Join(", ", GetActiveFilesSource());
        }

        /// <summary>
        /// The order of checks matters. For Preparing, an uninitialized transfer shows the item
        /// count, then lack of space wins over progress. For example, a Completed state with 3
        /// failed files gives the partial summary with progress and 3. States not listed here give
        /// null.
        /// </summary>
        private String BuildDisplayState()
        {
            if (State == TransferState.Transferring ||
                State == TransferState.Completed)
            {
                if (FailedFilesCount != 0)
                {
                    return Loc.Get("transfer_summary_partial", CurrentProgress, FailedFilesCount);
                }

                return Loc.Get("transfer_completed", CurrentProgress);
            }

            if (State == TransferState.Scheduled)
            {
                return Loc.Get("scheduled_format", GetItemsCount());
            }

            if (State == TransferState.Preparing && !_transfer.IsInitialized)
            {
                return Loc.Get("preparing_format", GetItemsCount());
            }

            if (State == TransferState.Preparing && _transfer.NotEnoughSpace)
            {
                return Loc.Get("status_not_enough_space");
            }

            if (State == TransferState.Preparing)
            {
                return Loc.Get("preparing_progress_format", CurrentProgress);
            }

            if (State == TransferState.Cancelling)
            {
                return Loc.Get("stopping_transfer_progress_format", CurrentProgress);
            }

            if (State == TransferState.DownloadingForCompression)
            {
                return Loc.Get("transfer_downloading_for_compression_format", _transfer.Compressor.DownloadProgress);
            }

            if (State == TransferState.Compressing)
            {
                return Loc.Get("transfer_compression_format", _transfer.Compressor.CompressionProgress);
            }

            if (State == TransferState.Decrypting)
            {
                return Loc.Get("transfer_decrypting_format", _transfer.Decryptor.DecryptionProgress);
            }

            return default;
        }

        private String BuildSpeedText()
        {
            // No speed is shown outside Transferring or for fully native transfers. The sampler
            // value must be positive, so a zero or negative reading also gives null.
            if (State != TransferState.Transferring || _transfer.IsFullyNative)
                return default;

            var speed = _speedSampler.BytesPerSecond;
            if (speed <= 0)
                return default;

            return $"{CommonHelper.FormatSize(speed)}/s";
        }

        /// <summary>
        /// The count is files minus failed minus uploaded. For example, 10 files with 2 failed and
        /// 5 uploaded shows 3, followed by the formatted size of TotalSize minus TransferredBytes.
        /// </summary>
        private String BuildRemainingItemsDescription()
        {
            var filesCount = GetItemsCount();
            var done = filesCount - FailedFilesCount - _transfer.UploadedFilesCount;
            var remainingBytes = _transfer.TotalSize - _transfer.TransferredBytes;

            return $"{done} – {CommonHelper.FormatSize(remainingBytes)}";
        }

        private String BuildTransferDescription()
        {
            String desc;
            if (State == TransferState.Scheduled)
            {
                // The first match wins: a source account ID of 1000 is checked before the
                // destination account, and both are checked before the CloudSync type.
                if (_transfer.SourceAccount.ID == 1_000)
                    desc = Loc.Get("descr_synchronizing_download_of_files");
                else if (_transfer.DestinationAccount.ID == 1_000)
                    desc = Loc.Get("descr_synchronizing_upload_of_files");
                else if (_transfer.Type == DalmeLio.Transfers.Enums.TransferType.CloudSync)
                    desc = Loc.Get("descr_synchronizing_cloud_transfer");
                else
                    desc = Loc.Get("descr_initializing_transfer");
                // Scheduled text returns early, so the item count is never appended to it.
                return desc;
            }
            else
            {
                if (_transfer.SourceAccount.ID == 1_000)
                    desc = Loc.Get("downloading_files");
                else if (_transfer.DestinationAccount.ID == 1_000)
                    desc = Loc.Get("uploading_files");
                else if (_transfer.Type == DalmeLio.Transfers.Enums.TransferType.CloudSync)
                    desc = Loc.Get("cloud_transfer_files");
                else desc = Loc.Get("transferring_files");
            }

            // The count is added only for more than one item. For example, 9 items gives the count
            // format with the chosen text and 9, while 1 item gives the bare text.
            if (GetItemsCount() > 1)
            {
                return Loc.Get("transfer_items_count_format", desc, GetItemsCount());
            }

            return desc;
        }

        private Boolean CanToggle()
        {
            // Toggle is disabled once the transfer is Completed or Cancelling. A state change
            // refreshes this through InvalidateRequerySuggested.
            return State != TransferState.Completed && State != TransferState.Cancelling;
        }

        private void OpenFolder(FileEntry gvItem)
        {
            if (gvItem is DummyFileEntry) return;
            try
            {
                // Opens the folder and asks for the source root items to be selected. Any
                // exception from the push shows an open-folder error instead.
                TriggerService.Push(new OpenFolderNotification(gvItem)
                {
                    ItemsToSelect = _transfer.Content.GetSourceRootItems()
                });
            }
            catch (System.Exception)
            {
                Dialog.TransfersOverlay.ShowDialog(DialogsUtil.Error(null, "alert_open_folder_failed", "alert_not_exist"));
            }
        }

        private void OpenResultFolder(FileEntry gvItem)
        {
            if (gvItem is DummyFileEntry) return;
            try
            {
                // Result items are selected only after completion. Before that, the folder opens
                // with nothing selected.
                TriggerService.Push(new OpenFolderNotification(gvItem)
                {
                    ItemsToSelect = _transfer.State == TransferState.Completed
                        ? _transfer.Content.GetResultRootItems()
                        : null
                });
            }
            catch (System.Exception)
            {
                Dialog.TransfersOverlay.ShowDialog(
                    DialogsUtil.Error(null, "alert_open_folder_failed", "alert_filedoesnotexist"));
            }
        }

        private void OnRetryFailedItems()
        {
            // After the failed items are reset, every property that depends on failures or state
            // is refreshed so that the bindings and the Toggle availability update.
            _transfer.ResetFailedItems();

            RaisePropertyChanged(() => CurrentProgress);
            RaisePropertyChanged(() => DisplayState);
            RaisePropertyChanged(() => State);
            RaisePropertyChanged(() => TransferDescription);
            RaisePropertyChanged(() => FailedFilesCount);
            RaisePropertyChanged(() => FailedFiles);
            GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested);
            // The transfer is started again only from these three states. In other states it is
            // left running as it is.
            if (_transfer.State is TransferState.Completed or TransferState.Cancelling or TransferState.Preparing)
            {
                LoadResolver();
            }
        }

        private void OnShowFailedItemsDetails()
        {
            // The error dialog gets this view model so it can list FailedFiles and call
            // RetryFailedItems.
            var failedDialog = new global::NeatView.Views.Dialog(ContainerExtensions.BuildUp(new TransferErrorDialogViewModel(this), false));
            failedDialog.ShowDialog();
        }

        /// <summary>
        /// Pause and continue: a running transfer is paused (the pause/continue caption and button
        /// follow the Paused state) and a paused one resumes; a scheduled one is stopped and a
        /// stopped one started again on its pending items.
        /// </summary>
        private void OnToggle()
        {
            if (State == TransferState.Transferring)
                _transfer.Pause();
            else if (State == TransferState.Paused)
                _transfer.Resume();
            else if (State == TransferState.Scheduled)
                _transfer.Stop();
            else if (State == TransferState.Cancelled) _ = Task.Run(LoadResolver);
        }

        private void OnTransferItemsDiscovered(object sender, TransferItemsDiscoveredEventArgs e)
        {
            RaisePropertyChanged(() => TransferDescription);
            RaisePropertyChanged(() => RemainingItemsDescription);
            RaisePropertyChanged(() => DisplayState);
        }

        private void OnTransferItemStateChanged(object sender, TransferItemStateChangedEventArgs e)
        {
            RaisePropertyChanged(() => ActiveFilesDescription);
            RaisePropertyChanged(() => RemainingItemsDescription);
            RaisePropertyChanged(() => FailedFilesCount);
        }

        private void OnTransferProgressUpdated(object sender, TransferProgressUpdatedEventArgs e)
        {
            // The sampler is updated before SpeedText is raised, so the binding reads the new
            // sample.
            _speedSampler.Update(_transfer.TransferredBytes);
            RaisePropertyChanged(() => CurrentProgress);
            RaisePropertyChanged(() => RemainingItemsDescription);
            RaisePropertyChanged(() => DisplayState);
            RaisePropertyChanged(() => SpeedText);
        }

        private void OnTransferStateChanged(object sender, TransferStateChangedEventArgs e)
        {
            if (e.NewState is TransferState.Transferring)
            {
                // Restarting the sampler on entering Transferring keeps bytes from earlier phases
                // or runs out of the speed.
                _speedSampler.Reset();
            }

            RaisePropertyChanged(() => State);
            RaisePropertyChanged(() => Item);
            RaisePropertyChanged(() => DisplayState);
            RaisePropertyChanged(() => TransferDescription);
            RaisePropertyChanged(() => SpeedText);
            RaisePropertyChanged(() => ActiveFilesDescription);
            RaisePropertyChanged(() => RemainingItemsDescription);
            RaisePropertyChanged(() => FailedFilesCount);
            // Commands are re-queried here so that CanToggle reflects the new state.
            GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested);

            // Finished is raised for a clean completion, for cancelling, or for Preparing with
            // insufficient space. A completion that has failed files does not raise it here.
            if ((e.NewState is TransferState.Completed && e.Transfer.FailedFilesCount == 0) ||
                e.NewState == TransferState.Cancelling ||
                (e.NewState is TransferState.Preparing && e.Transfer.NotEnoughSpace))
            {
                CleanUp();
            }
        }

        private void OnShowResultItems()
        {
            // Only a completed transfer has result items to select. Exceptions from the push are
            // swallowed.
            if (State != TransferState.Completed) return;
            try
            {
                TriggerService.Push(new DalmeLio.Requests.Notifications.Misc.RaiseFolderOpenNotification()
                {
                    Folder = _transfer.DestinationFolder,
                    ItemsToSelect = _transfer.Content.GetResultRootItems()
                });
            }
            catch (System.Exception)
            {
            }
        }

        private void OpenFileOnDoubleClick()
        {
            if (State != TransferState.Completed) return;
            try
            {
                var listItems = _transfer.Content.GetResultRootItems();
                // The file is opened only when there is exactly one result root item. A null list
                // gives a null count, which is not 1, so it returns.
                if (listItems?.Count != 1) return;

                var single = listItems.First();
                if (single == null) return;

                TriggerService.Push(new RaiseFileOpenNotification() { File = single });
            }
            catch (System.Exception)
            {
            }
        }

        private void OnShowErrorDetails()
        {
            var exception = _transfer.TransferException;
            // A UiException is shown as its plain message in a warning box. Any other exception
            // goes to the detailed error dialog.
            if (exception is UiException)
            {
                Dialog.TransfersOverlay.ShowDialog(
                    new TextMessageDialogViewModel(exception.Message, MessageBoxButton.OK, MessageBoxImage.Warning));
                return;
            }

            Dialog.TransfersOverlay.ShowDialog(DialogsUtil.ErrorV2(exception, "alert_open_folder_failed", "lbl_details"));
        }

        private void CleanUp()
        {
            // The flag is set before Finished is raised, so a later close does not call CleanUp
            // again.
            _isResolverLoaded = true;
            Finished?.Invoke(this, System.EventArgs.Empty);
        }

        private void OnOpenSourceFolder()
        {
            OpenFolder(SourceFolder);
        }

        private Boolean CanOpenSourceFolder()
        {
            return SourceFolder != null;
        }

        private void OnOpenDestinationFolder()
        {
            OpenResultFolder(DestinationFolder);
        }

        private void OnTriggerDetailedView()
        {
            // IsDetailedView is a plain auto-property, so the change is announced here by hand.
            IsDetailedView = !IsDetailedView;
            RaisePropertyChanged(() => IsDetailedView);
        }
    }
}
