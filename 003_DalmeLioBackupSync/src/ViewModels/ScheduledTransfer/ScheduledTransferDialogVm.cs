/*
 * Drives the scheduled-transfer list dialog. It loads item view models through
 * ScheduledTransferViewModelService, then filters and sorts that service's collection view, and
 * exposes commands that act on one item or on all scheduled items. Run, stop and remove requests
 * go to IScheduledTransferRequestsService by item Id, and pause changes go there as Update calls
 * on the item's model. Add, edit and rename open a wizard on the dialog's overlays. OnLoaded loads
 * the items, installs the filter, applies the stored sort and starts a 30-second timer that
 * refreshes each item's next-launch text; OnClosing stops that timer and unsubscribes this
 * instance from TriggerService.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Dialogs;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard;
using DalmeLio.BackupSync.Views.ScheduledTransfer;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Extras.ViewModels.Activity;
using DalmeLio.Models.Activity;
using DalmeLio.Models.Jobs;
using DalmeLio.Models.ScheduledTransfer;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.Requests.Services;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog;
using Autofac;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer
{
    /// <summary>
    /// Uses its Dialog for the list view, the two sub-dialog overlays and the missed-runs button,
    /// so those members must exist on the view.
    /// </summary>
    class ScheduledTransferDialogVm : DialogViewModel<ScheduledTransferDialog>
    {
        [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
        public IScheduledTransferRequestsService ScheduledTransferService { get; set; }

        [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
        public ITriggerService TriggerService { get; set; }

        [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
        public ScheduledTransferViewModelService ScheduledTransferViewModelService { get; set; }

        [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
        public ISettingsService SettingsService { get; set; }

        /// <summary>
        /// Leaves all four services null; they can only be assigned through their public setters.
        /// </summary>
        public ScheduledTransferDialogVm()
        {
        }

        public ICollectionView ItemsView => ScheduledTransferViewModelService?.View;

        /// <summary>
        /// Each read of a command property builds a new command object, so bindings get a fresh
        /// instance whenever they re-read it.
        /// </summary>
        public ICommand RemoveCommand => NeatView.Misc.DelegateCommand<ScheduledTransferItemVm>.Create(OnRemove);

        public ICommand RenameCommand => NeatView.Misc.DelegateCommand<ScheduledTransferItemVm>.Create(OnRename);

        public ICommand EditCommand => NeatView.Misc.DelegateCommand<ScheduledTransferItemVm>.Create(OnEdit);

        /// <summary>
        /// Run now is enabled for an idle or a paused job (OnRunNow confirms a paused one with a
        /// warning). A running job, and a null item, leave the command disabled.
        /// </summary>
        public ICommand RunNowCommand => NeatView.Misc.DelegateCommand<ScheduledTransferItemVm>.Create(OnRunNow,
            c => c?.Status == ScheduledTransferStatus.Idle || c?.Status == ScheduledTransferStatus.Paused);

        /// <summary>
        /// Stop is enabled only while the item is Running.
        /// </summary>
        public ICommand StopCommand => NeatView.Misc.DelegateCommand<ScheduledTransferItemVm>.Create(OnStop,
            c => c?.Status == ScheduledTransferStatus.Running);

        /// <summary>
        /// Enabled for every status other than Running.
        /// </summary>
        public ICommand TogglePauseCommand => NeatView.Misc.DelegateCommand<ScheduledTransferItemVm>.Create(OnTogglePause,
            c => c?.Status != ScheduledTransferStatus.Running);

        /// <summary>
        /// Pause-all and resume-all consider only scheduled items (see AllScheduledItems);
        /// pause-all targets status None, not Idle.
        /// </summary>
        public ICommand PauseAllCommand => new NeatView.Misc.DelegateCommand(OnPauseAll, CanPauseAll);

        public ICommand ResumeAllCommand => new NeatView.Misc.DelegateCommand(OnResumeAll, CanResumeAll);

        public ICommand ShowSettingsPageCommand => NeatView.Misc.DelegateCommand.Create(OnShowSettingsPage);

        public ICommand ShowLogCommand => NeatView.Misc.DelegateCommand<ScheduledTransferItemVm>.Create(OnShowLog);

        public ICommand AddNewCommand => NeatView.Misc.DelegateCommand.Create(OnAddNew);

        public ICommand ClearMissedRunsFilterCommand => NeatView.Misc.DelegateCommand.Create(OnClearMissedRunsFilter);

        public ICommand RunMissedRunScheduledTransfersCommand => NeatView.Misc.DelegateCommand.Create(OnRunMissedRunScheduledTransfers);

        public ICommand ShowStatusInfoCommand => NeatView.Misc.DelegateCommand<ScheduledTransferItemVm>.Create(OnShowStatusInfo);

        public ICommand ShowHistoryCommand => NeatView.Misc.DelegateCommand<ScheduledTransferItemVm>.Create(OnShowHistory);

        /// <summary>
        /// When non-null, Filter keeps only items whose Name appears in this list; null switches
        /// this part of the filter off.
        /// </summary>
        public List<ScheduledTransferItem> FilterByMissedScheduledTransfers { get; set; }

        /// <summary>
        /// Fetched from SettingsService on every access; the sort commands write into the returned
        /// settings object.
        /// </summary>
        private SettingsScheduledTransfer TransferSettings => SettingsService.GetSettings<SettingsScheduledTransfer>();

        /// <summary>
        /// Rebuilt on every read, so the check marks always reflect the stored settings; ApplySort
        /// raises a change for it.
        /// </summary>
        public IEnumerable SortItems => GetSortItems();

        /// <summary>
        /// Stores the chosen field, then re-sorts the view and refreshes the menu.
        /// </summary>
        public ICommand ChangeSortByCommand => NeatView.Misc.DelegateCommand<JobSortBy>.Create(sortBy =>
        {
            TransferSettings.SortBy = sortBy;
            ApplySort();
        });

        public ICommand ChangeSortDirectionCommand => NeatView.Misc.DelegateCommand<JobSortDirection>.Create(direction =>
        {
            TransferSettings.SortDirection = direction;
            ApplySort();
        });

        /// <summary>
        /// Builds the sort menu: four field entries, a separator, then the two direction entries,
        /// each created with its enum value alongside the command.
        /// </summary>
        private IEnumerable GetSortItems()
        {
            yield return SortByItem(JobSortBy.Name, "Common.Sort.Name", "SortNameIcon");
            yield return SortByItem(JobSortBy.DateAdded, "Common.Sort.DateAdded", "SortDateIcon");
            yield return SortByItem(JobSortBy.LastRun, "Common.Sort.LastRun", "SortDateIcon");
            yield return SortByItem(JobSortBy.Status, "Common.Sort.Status", "SortTypeIcon");
            yield return MenuItemFactory.CreateSeparator();
            yield return DirectionItem(JobSortDirection.Ascending, "Common.Sort.Ascending", "SortAscendingIcon");
            yield return DirectionItem(JobSortDirection.Descending, "Common.Sort.Descending", "SortDescendingIcon");
        }

        private NeatView.Misc.MenuItem SortByItem(JobSortBy sortBy, string key, string icon)
        {
            // Only the entry equal to the stored SortBy comes out checked.
            var item = MenuItemFactory.Create(Loc.Get(key), ChangeSortByCommand,
                FlatIcon.Get(icon), sortBy);
            item.IsChecked = TransferSettings.SortBy == sortBy;
            return item;
        }

        private NeatView.Misc.MenuItem DirectionItem(JobSortDirection direction, string key, string icon)
        {
            // Only the entry equal to the stored SortDirection comes out checked.
            var item = MenuItemFactory.Create(Loc.Get(key), ChangeSortDirectionCommand,
                FlatIcon.Get(icon), direction);
            item.IsChecked = TransferSettings.SortDirection == direction;
            return item;
        }

        private void ApplySort()
        {
            var view = ItemsView;
            // The view is null until ScheduledTransferViewModelService is set, and sorting is then
            // skipped.
            if (view == null)
            {
                return;
            }

            // Maps the sort field to an item property; Status sorts by HealthSortOrder, and
            // DateAdded covers every other value. Example: LastRun with Descending gives
            // SortDescription("LastRun", Descending).
            var property = TransferSettings.SortBy switch
            {
                JobSortBy.Name => "Name",
                JobSortBy.LastRun => "LastRun",
                JobSortBy.Status => "HealthSortOrder",
                _ => "DateAdded"
            };
            var direction = TransferSettings.SortDirection == JobSortDirection.Ascending
                ? ListSortDirection.Ascending
                : ListSortDirection.Descending;
            GuiUtils.Invoke(() =>
            {
                // DeferRefresh makes the clear and add produce one refresh rather than one per
                // change.
                using (view.DeferRefresh())
                {
                    view.SortDescriptions.Clear();
                    view.SortDescriptions.Add(new SortDescription(property, direction));
                }
            }, true);
            // Tells bindings to rebuild the menu so its check marks follow the new choice.
            RaisePropertyChanged(() => SortItems);
        }

        private void OnTogglePause(ScheduledTransferItemVm obj)
        {
            // Toggles between Paused and None: a paused item becomes None, and any other status
            // (for example Idle) becomes Paused.
            obj.Status = obj.IsPaused ? ScheduledTransferStatus.None : ScheduledTransferStatus.Paused;
            // Sends the changed model to the service so the new status is stored.
            ScheduledTransferService.Update(obj.Model);
        }

        private void OnShowSettingsPage()
        {
            TriggerService.Push(new ShowSettingsPageNotification
            {
                Page = typeof(ScheduledTransferSettingsVm)
            });
        }

        private IEnumerable<ScheduledTransferItemVm> AllScheduledItems()
        {
            // Keeps only items launched on a schedule; yields an empty sequence when the service
            // or its Items is null.
            return ScheduledTransferViewModelService?.Items
                ?.Where(c => c.LaunchType == LaunchType.Scheduled)
                ?? Enumerable.Empty<ScheduledTransferItemVm>();
        }

        private bool CanPauseAll()
        {
            // True when at least one scheduled item has status None.
            return AllScheduledItems().Any(c => c.Status == ScheduledTransferStatus.None);
        }

        private bool CanResumeAll()
        {
            // True when at least one scheduled item is Paused.
            return AllScheduledItems().Any(c => c.Status == ScheduledTransferStatus.Paused);
        }

        private void OnPauseAll()
        {
            // ToList fixes the set of matching items before their statuses change, so each one is
            // updated exactly once.
            foreach (var item in AllScheduledItems().Where(c => c.Status == ScheduledTransferStatus.None).ToList())
            {
                item.Status = ScheduledTransferStatus.Paused;
                ScheduledTransferService.Update(item.Model);
            }
        }

        private void OnResumeAll()
        {
            // Same snapshot as OnPauseAll; every paused scheduled item returns to None and is sent
            // to the service.
            foreach (var item in AllScheduledItems().Where(c => c.Status == ScheduledTransferStatus.Paused).ToList())
            {
                item.Status = ScheduledTransferStatus.None;
                ScheduledTransferService.Update(item.Model);
            }
        }

        private ScheduledTransferItemVm _selectedItem;

        public ScheduledTransferItemVm SelectedItem
        {
            get => _selectedItem;

            set
            {
                // Skips the change notification when the same item is set again.
                if (Equals(value, _selectedItem))
                {
                    return;
                }

                _selectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// Asks for confirmation on the item's own overlay. A paused item gets a separate message
        /// and a warning icon, and the job runs only if the user answers Yes.
        /// </summary>
        private async void OnRunNow(ScheduledTransferItemVm vm)
        {
            var overlay = GetItemDialog(vm);
            var message = vm.IsPaused
                ? Loc.Get("ScheduledTransfer.Main.RunNow.ConfirmPaused")
                : Loc.Get("ScheduledTransfer.Main.RunNow.Confirm");
            var image = vm.IsPaused ? MessageBoxImage.Warning : MessageBoxImage.Question;
            var dlg = new TextMessageDialogViewModel(message, MessageBoxButton.YesNo, image);
            await overlay.ShowDialog(dlg);
            if (dlg.Result == MessageBoxResult.Yes)
            {
                ScheduledTransferService.Run(vm.Id);
            }
        }

        private void OnStop(ScheduledTransferItemVm vm)
        {
            ScheduledTransferService.Stop(vm.Id);
        }

        /// <summary>
        /// Looks for the overlay inside the row's template. It falls back to the dialog-level
        /// overlay when the row has no generated container, the template part is missing or the
        /// lookup throws.
        /// </summary>
        private SubDialogOverlay GetItemDialog(ScheduledTransferItemVm vm)
        {
            SubDialogOverlay overlay = null;
            try
            {
                if (Dialog.ListView.ItemContainerGenerator.ContainerFromItem(vm) is ListBoxItem container)
                {
                    overlay = container.Template.FindName("PART_SubDialogOverlay", container) as SubDialogOverlay;
                }
            }
            catch (Exception)
            {
                // ignore
            }

            return overlay ?? Dialog.SubDialogOverlay;
        }

        public string FilterText
        {
            get => _filterText;

            set
            {
                if (value == _filterText)
                {
                    return;
                }

                _filterText = value;
                // Refreshing the view makes Filter re-evaluate every item against the new text.
                GuiUtils.Invoke(() => ItemsView?.Refresh(), true);
                RaisePropertyChanged(nameof(FilterText));
            }
        }

        private string _filterText;

        private bool _isSearchVisible;

        public bool IsSearchVisible
        {
            get => _isSearchVisible;

            private set
            {
                if (_isSearchVisible == value)
                {
                    return;
                }

                _isSearchVisible = value;
                RaisePropertyChanged(nameof(IsSearchVisible));
            }
        }

        /// <summary>
        /// Hiding the search box also clears the text, which refreshes the view to show all items
        /// again.
        /// </summary>
        public ICommand ToggleSearchCommand => NeatView.Misc.DelegateCommand.Create(() =>
        {
            IsSearchVisible = !IsSearchVisible;
            if (!IsSearchVisible)
            {
                FilterText = null;
            }
        });

        /// <summary>
        /// The wizard context wraps the existing item and starts at the source/target page. The
        /// wizard is shown on SubDialogOverlay and gets SubDialogOverlay2 as its own overlay, so
        /// its prompts stack above it.
        /// </summary>
        private void OnEdit(ScheduledTransferItemVm obj)
        {
            var wizard = new AddNewScheduledTransferWizardContext(obj)
            {
                Overlay = Dialog.SubDialogOverlay2
            };
            wizard.WizardDialog = new WizardViewModel(
                new ScheduledTransferSourceTargetItemsPageVm(wizard, ScheduledTransferViewModelService.Items)
                    .BuildUp());
            var dlg = new WizardDialogViewModel(wizard);
            Dialog.SubDialogOverlay.ShowDialog(dlg);
        }

        /// <summary>
        /// Rename reuses the edit wizard context but starts directly at the finalize page.
        /// </summary>
        private void OnRename(ScheduledTransferItemVm obj)
        {
            var wizard = new AddNewScheduledTransferWizardContext(obj)
            {
                Overlay = Dialog.SubDialogOverlay2
            };
            wizard.WizardDialog = new WizardViewModel(
                new ScheduledTransferFinalizePageWizardVm(wizard).BuildUp());
            var dlg = new WizardDialogViewModel(wizard);
            Dialog.SubDialogOverlay.ShowDialog(dlg);
        }

        /// <summary>
        /// Same wizard as OnEdit, but the context is created without an item.
        /// </summary>
        private void OnAddNew()
        {
            var wizard = new AddNewScheduledTransferWizardContext
            {
                Overlay = Dialog.SubDialogOverlay2
            };
            wizard.WizardDialog = new WizardViewModel(
                new ScheduledTransferSourceTargetItemsPageVm(wizard, ScheduledTransferViewModelService.Items)
                    .BuildUp());
            var dlg = new WizardDialogViewModel(wizard);
            Dialog.SubDialogOverlay.ShowDialog(dlg);
        }

        protected override async Task OnLoaded()
        {
            // Items must be loaded before the filter is installed and the view refreshed.
            await ScheduledTransferViewModelService.Load();
            ScheduledTransferViewModelService.SetFilter(Filter);
            ItemsView.Refresh();
            _nextLaunchTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(30)
            };
            _nextLaunchTimer.Tick += OnNextLaunchTick;
            _nextLaunchTimer.Start();
            // Bindings read ItemsView again, so the list picks up the loaded view.
            RaisePropertyChanged(() => ItemsView);
            // A sorting failure is logged and does not stop the dialog from loading.
            try
            {
                ApplySort();
            }
            catch (Exception e)
            {
                Log.Error(e, "Scheduled transfer ordering");
            }
        }

        protected override Task OnClosing(CancelEventArgs args)
        {
            // Stops the timer and detaches its handler so it no longer fires after the dialog
            // closes.
            if (_nextLaunchTimer != null)
            {
                _nextLaunchTimer.Stop();
                _nextLaunchTimer.Tick -= OnNextLaunchTick;
                _nextLaunchTimer = null;
            }

            TriggerService.UnsubscribeFromAll(this);
            return base.OnClosing(args);
        }

        private System.Windows.Threading.DispatcherTimer _nextLaunchTimer;

        /// <summary>
        /// Runs every 30 seconds and asks each item to recompute its next-launch text.
        /// </summary>
        private void OnNextLaunchTick(object sender, EventArgs e)
        {
            var items = ScheduledTransferViewModelService?.Items;
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                item.RefreshNextLaunchText();
            }
        }

        /// <summary>
        /// Both tests must pass. Example: with text "nas" and a missed list holding "NAS Daily",
        /// the item "NAS Daily" is kept, while "NAS Weekly" matches the text but is dropped by the
        /// list check.
        /// </summary>
        private bool Filter(object obj)
        {
            var vm = (ScheduledTransferItemVm)obj;
            var valid = true;
            if (!string.IsNullOrEmpty(FilterText))
            {
                valid = CommonHelper.ContainsCaseInsensitive(vm.Name, FilterText);
            }

            if (FilterByMissedScheduledTransfers != null)
            {
                valid = valid && FilterByMissedScheduledTransfers.Any(c => c.Name == vm.Name);
            }

            return valid;
        }

        /// <summary>
        /// Removal happens only after the user confirms Yes on the item's overlay.
        /// </summary>
        private async void OnRemove(ScheduledTransferItemVm item)
        {
            var overlay = GetItemDialog(item);
            var dlg = new TextMessageDialogViewModel(Loc.Get("ScheduledTransfer.Main.Remove.Confirm"),
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            await overlay.ShowDialog(dlg);
            if (dlg.Result == MessageBoxResult.Yes)
            {
                ScheduledTransferService.Remove(item.Id);
            }
        }

        private void OnShowLog(ScheduledTransferItemVm vm)
        {
            // With no item passed, the current selection is used; if that is also null, the
            // activity page opens with a null Id and name.
            var context = vm ?? _selectedItem;
            ActivityPageVm.Open(ActivitySource.ScheduledTransfer, context?.Id, context?.Name);
        }

        private async void OnShowStatusInfo(ScheduledTransferItemVm vm)
        {
            if (vm == null)
            {
                return;
            }

            var overlay = GetItemDialog(vm);
            // Maps the last run outcome to a message and icon; any other value shows the
            // unknown-status text with a question icon.
            var (message, image) = vm.ScheduledTransferRunStatus switch
            {
                ScheduledTransferRunStatus.NotRun => (Loc.Get("ScheduledTransfer.Main.Status.NotRun"), MessageBoxImage.Information),
                ScheduledTransferRunStatus.InProgress => (Loc.Get("ScheduledTransfer.Main.Status.InProgress"), MessageBoxImage.Information),
                ScheduledTransferRunStatus.Success => (Loc.Get("ScheduledTransfer.Main.Status.Success"), MessageBoxImage.Information),
                ScheduledTransferRunStatus.SuccessWithErrors => (Loc.Get("ScheduledTransfer.Main.Status.SuccessWithErrors"), MessageBoxImage.Warning),
                ScheduledTransferRunStatus.Error => (Loc.Get("ScheduledTransfer.Main.Status.Error"), MessageBoxImage.Error),
                ScheduledTransferRunStatus.Interrupted => (Loc.Get("ScheduledTransfer.Main.Status.Interrupted"), MessageBoxImage.Warning),
                _ => (Loc.Get("Backup.Main.Status.Unknown"), MessageBoxImage.Question)
            };
            var dlg = new TextMessageDialogViewModel(message, MessageBoxButton.OK, image);
            await overlay.ShowDialog(dlg);
        }

        private void OnShowHistory(ScheduledTransferItemVm obj)
        {
            // The history dialog is shown on the dialog-level overlay, not the row's overlay.
            var vm = new ScheduledTransferHistoryDialogVm(obj).BuildUp();
            var dialog = vm.AsTitleDialog();
            Dialog.SubDialogOverlay.ShowDialog(dialog);
        }

        private void OnClearMissedRunsFilter()
        {
            // Dropping the list and refreshing makes every item pass the missed-runs part of the
            // filter again.
            FilterByMissedScheduledTransfers = null;
            ItemsView.Refresh();
            RaisePropertyChanged(() => FilterByMissedScheduledTransfers);
        }

        private void OnRunMissedRunScheduledTransfers()
        {
            // Starts each missed transfer by Id; a null list starts nothing.
            foreach (var it in FilterByMissedScheduledTransfers ?? new List<ScheduledTransferItem>())
            {
                ScheduledTransferService.Run(it.Id);
            }

            // The button is hidden afterwards, but the missed-runs filter stays until it is
            // cleared.
            Dialog.RunMissedScheduledTransfersButton.Visibility = Visibility.Collapsed;
        }
    }
}
