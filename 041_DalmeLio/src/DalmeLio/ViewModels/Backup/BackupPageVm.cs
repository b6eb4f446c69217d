/*
 * Drives the backup list page by filtering and sorting the item view supplied by
 * BackupViewModelService, counting items by health for the summary bar, and opening confirmation
 * dialogs, wizards, history and the activity page for single items. OnLoaded must run first: it
 * awaits the service load, installs FilterItem as the view predicate, applies the stored sort,
 * then subscribes to the item collection, to each item's changes and to locale changes. OnClosing
 * undoes those subscriptions. Search text, the health filter and the missed-backups list are the
 * shared state that FilterItem reads on every view refresh. Item health changes pass through
 * ScheduleRefresh, which updates the summary on the UI thread.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using App.Views;
using DalmeLio.BackupSync.ViewModels.Backup;
using DalmeLio.BackupSync.ViewModels.Backup.Dialogs;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Extras.ViewModels.Activity;
using DalmeLio.Models.Activity;
using DalmeLio.Models.Backup;
using DalmeLio.Models.Jobs;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.Requests.Services;
using DalmeLio.ViewModels.Browser;
using DalmeLio.ViewModels.Settings.Backup;
using NeatView.Controls;
using NeatView.Controls.TabsControl;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog;

namespace DalmeLio.ViewModels.Backup
{
    public partial class BackupPageVm : DialogViewModel<BackupPageView>
    {
        #region Implementation
        /// <summary>
        /// Search text matched against item names; setting it to a non-empty value also drops the
        /// health filter.
        /// </summary>
        private string filterText;
        private bool searchVisible;
        private BackupItemVm selectedItem;
        private ObservableCollection<BackupItemVm> observedItems;
        /// <summary>
        /// Null means no health filter, which the summary bar shows as "All" through IsAllSelected.
        /// </summary>
        private RunHealth? filterHealth;
        #region Properties

        /// <summary>
        /// Assigned from outside; OnLoaded and OnClosing use BackupViewModelService and
        /// TriggerService without null checks, so they must be set before the page loads.
        /// </summary>
        public IBackupRequestsService BackupService { get; set; }
        public ITriggerService TriggerService { get; set; }
        public BackupViewModelService BackupViewModelService { get; set; }
        public ISettingsService SettingsService { get; set; }


        #region NavigatorItem

        public override string Title => Loc.Get("STR_PAGE_TITLE_BACKUP");
        public override object Icon => FlatIcon.Get("I-BACKUP");

        #endregion

        /// <summary>
        /// Null until BackupViewModelService is set, which is why most readers use the
        /// null-conditional operator.
        /// </summary>
        public ICollectionView ItemsView => BackupViewModelService?.View;

        public ICommand RemoveCommand => new DelegateCommand<BackupItemVm>(ConfirmRemoveBackup);

        public ICommand RenameCommand => new DelegateCommand<BackupItemVm>(RenameBackup);

        public ICommand EditCommand => new DelegateCommand<BackupItemVm>(EditBackup);

        /// <summary>
        /// The can-execute check turns the command off when the bound item is null.
        /// </summary>
        public ICommand RunNowCommand => new DelegateCommand<BackupItemVm>(ConfirmRunBackup, item => item != null);

        public ICommand TogglePauseCommand => new DelegateCommand<BackupItemVm>(TogglePause, item => item != null);

        /// <summary>
        /// Sort changes are written into the object returned here, and RebuildSortMenu reads them
        /// back from it.
        /// </summary>
        private SettingsBackup GetBackupSettings() => SettingsService.GetSettings<SettingsBackup>();

        public ICommand ShowSettingsPageCommand => new DelegateCommand(ShowBackupSettings);

        public ICommand ShowLogCommand => new DelegateCommand<BackupItemVm>(ShowActivityLog);

        public ICommand AddNewCommand => new DelegateCommand(AddNewBackup);

        public ICommand ShowStoragesCommand => new DelegateCommand(OpenCloudBrowser);

        public ICommand ClearMissedRunsFilterCommand => new DelegateCommand(ClearMissedRunsFilter);

        public ICommand RunMissedRunBackupsCommand => new DelegateCommand(RunMissedBackups);

        public ICommand ShowStatusInfoCommand => new DelegateCommand<BackupItemVm>(ShowStatusInfo);

        public ICommand ShowHistoryCommand => new DelegateCommand<BackupItemVm>(ShowHistory);

        /// <summary>
        /// When not null, only items whose Id appears in this list pass FilterItem; setting a
        /// health filter resets it to null. It raises no notification of its own, so code that
        /// assigns it raises them.
        /// </summary>
        public List<BackupItem> FilterByMissedBackups { get; set; }
        public BackupItemVm SelectedItem
        {
            set
            {
                // Skips notification when the same item is selected again.
                if (Equals(value, selectedItem)) return;
                selectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
            get => selectedItem;
        }

        public string FilterText
        {
            set
            {
                if (value == filterText) return;
                filterText = value;
                // Search and health filter are exclusive in this direction only: typing "doc"
                // while Failed is selected drops Failed, but choosing a health later keeps the
                // text.
                if (!string.IsNullOrEmpty(filterText)) filterHealth = null;
                GuiUtils.Invoke(() => ItemsView?.Refresh(), true);

                RaisePropertyChanged(nameof(FilterText));
                // IsSearchActive also feeds HasSummary, so the summary notifications follow.
                RaisePropertyChanged(nameof(IsSearchActive));
                RaisePropertyChanged(nameof(IsFilterActive));
                RaisePropertyChanged(nameof(FilterByHealth));
                RaiseSummaryChanged();
            }
            get => filterText;
        }

        public bool IsSearchVisible
        {
            private set
            {
                if (searchVisible == value) return;
                searchVisible = value;
                RaisePropertyChanged(nameof(IsSearchVisible));
            }
            get => searchVisible;
        }

        public bool IsSearchActive => !string.IsNullOrEmpty(FilterText);
        /// <summary>
        /// True when any of the three filters narrows the view.
        /// </summary>
        public bool IsFilterActive => IsSearchActive || filterHealth.HasValue || FilterByMissedBackups != null;

        public ICommand ClearFiltersCommand => new DelegateCommand(ClearAllFilters);


        #region Sorting

        public IEnumerable SortItems => CreateSortItems();

        public ICommand ChangeSortByCommand => new DelegateCommand<JobSortBy>(SetSortBy);

        public ICommand ChangeSortDirectionCommand => new DelegateCommand<JobSortDirection>(SetSortDirection);

        /// <summary>
        /// Lazily yields two sort-by items, a separator and two direction items; each enumeration
        /// reads settings again, so the check marks follow the current choice whenever bindings
        /// re-read SortItems.
        /// </summary>
        IEnumerable CreateSortItems()
        {
            yield return CreateSortByMenuItem(JobSortBy.NameSort, "STR_SORT_BY_NAME", "I-SORT-NAME");
            yield return CreateSortByMenuItem(JobSortBy.LastRunDateSort, "STR_SORT_BY_DATE", "I-SORT-DATE");
            yield return new GridSeparator();
            yield return CreateSortDirectionMenuItem(JobSortDirection.Asc, "STR_SORT_BY_ASC", "I-SORT-UP");
            yield return CreateSortDirectionMenuItem(JobSortDirection.Desc, "STR_SORT_BY_DESC", "I-SORT-DOWN");
        }

        NeatView.Misc.MenuItem CreateSortByMenuItem(JobSortBy sortBy, string resourceKey, string iconKey)
        {
            NeatView.Misc.MenuItem menuItem = MenuItemFactory.Create(Loc.Get(resourceKey), ChangeSortByCommand, FlatIcon.Get(iconKey), sortBy);
            menuItem.IsChecked = GetBackupSettings().SortBy == sortBy;
            return menuItem;
        }

        NeatView.Misc.MenuItem CreateSortDirectionMenuItem(JobSortDirection sortDirection, string resourceKey, string iconKey)
        {
            NeatView.Misc.MenuItem menuItem = MenuItemFactory.Create(Loc.Get(resourceKey), ChangeSortDirectionCommand, FlatIcon.Get(iconKey), sortDirection);
            menuItem.IsChecked = GetBackupSettings().SortDirection == sortDirection;
            return menuItem;
        }

        /// <summary>
        /// Applies the stored sort to the view, then tells bindings to rebuild the menu so the
        /// check marks move.
        /// </summary>
        void RebuildSortMenu()
        {
            var view = ItemsView;
            // Before OnLoaded has created the view there is nothing to sort.
            if (view == null) return;

            // Maps the stored sort choice to the item property the view sorts on; "date" sorts by
            // NextLaunch, and any value not listed falls back to LaunchType.
            var sortBy = GetBackupSettings().SortBy switch
            {
                JobSortBy.NameSort => nameof(BackupItemVm.Name),
                JobSortBy.LastRunDateSort => nameof(BackupItemVm.NextLaunch),
                JobSortBy.LastRunDurationSort => nameof(BackupItemVm.LastRun),
                _ => nameof(BackupItemVm.LaunchType)
            };
            // Any direction other than Asc sorts descending.
            var direction = GetBackupSettings().SortDirection == JobSortDirection.Asc ? ListSortDirection.Ascending : ListSortDirection.Descending;

            // Clearing first keeps exactly one sort key on the view.
            GuiUtils.Invoke(() => { view.SortDescriptions.Clear(); view.SortDescriptions.Add(new SortDescription(sortBy, direction)); }, true);
            RaisePropertyChanged(nameof(SortItems));
        }

        #endregion

        /// <summary>
        /// A null or zero count compares false, so the summary hides when the list is empty or
        /// search text is present.
        /// </summary>
        public bool HasSummary => BackupViewModelService?.Items?.Count > 0 && !IsSearchActive;

        public RunHealth? FilterByHealth
        {
            get => filterHealth;
            private set
            {
                if (filterHealth == value)
                    return;
                filterHealth = value;
                // Health and missed-backups filters are exclusive: picking a health clears the
                // missed list and notifies its binding.
                if (filterHealth.HasValue && FilterByMissedBackups != null)
                {
                    FilterByMissedBackups = null;
                    RaisePropertyChanged(nameof(FilterByMissedBackups));
                }
                GuiUtils.Invoke(() => ItemsView?.Refresh(), true);
                RaisePropertyChanged(nameof(FilterByHealth));
                RaisePropertyChanged(nameof(IsFilterActive));
                RaiseSummaryChanged();
            }
        }

        public bool IsAllSelected => !filterHealth.HasValue;

        public ICommand FilterByHealthCommand => new DelegateCommand<RunHealth>(ToggleHealthFilter);

        public ICommand ClearHealthFilterCommand => new DelegateCommand(ClearHealthFilter);

        public string SummaryAllText
        {
            get
            {
                var label = Loc.Get("STR_BACKUPS_SUMMARY_ITEM_ALL");
                // Counts every loaded item, not just those visible through the current filter.
                var total = BackupViewModelService?.Items?.Count ?? 0;
                return FormatSummary(label, total);
            }
        }

        public string SummaryHealthyText => GetHealthSummary(RunHealth.Healthy, "STR_BACKUPS_SUMMARY_ITEM_HEALTHY");

        public string SummaryWarningText => GetHealthSummary(RunHealth.Warning, "STR_BACKUPS_SUMMARY_ITEM_WARNING");

        public string SummaryFailedText => GetHealthSummary(RunHealth.Failed, "STR_BACKUPS_SUMMARY_ITEM_FAILED");

        public string SummaryPausedText => GetHealthSummary(RunHealth.Paused, "STR_BACKUPS_SUMMARY_ITEM_PAUSED");

        public string SummaryNeverRunText => GetHealthSummary(RunHealth.NeverRun, "STR_BACKUPS_SUMMARY_ITEM_NEVER_RUN");

        string GetHealthSummary(RunHealth health, string labelKey)
        {
            var count = BackupViewModelService?.Items?.Count(i => i.Health == health) ?? 0;
            // Null rather than a zero count, so a health with no items produces no summary text.
            return count > 0 ? FormatSummary(Loc.Get(labelKey), count) : null;
        }

        static string FormatSummary(string label, int count) => Loc.Get("STR_BACKUPS_SUMMARY_COUNT_FORMAT", label, count);

        public string LastFailureText
        {
            get
            {
                // Only the run is needed here; the owning item is discarded.
                var failure = FindLatestFailedRun(out _);
                if (failure == null) return null;
                return Loc.Get("STR_BACKUPS_SUMMARY_LAST_FAILURE", Utils.FormatDate(failure.StartTime.LocalDateTime));
            }
        }

        /// <summary>
        /// Rescans every run of every item on each read; RaiseSummaryChanged re-raises it together
        /// with LastFailureText.
        /// </summary>
        public bool HasLastFailure => FindLatestFailedRun(out _) != null;

        public ICommand ShowLastFailureCommand => new DelegateCommand(OpenLastFailure);

        /// <summary>
        /// Finds the most recent failed run across all items; returns the run and its owning item.
        /// </summary>
        BackupRun FindLatestFailedRun(out BackupItemVm owner)
        {
            owner = null;
            var items = BackupViewModelService?.Items;
            if (items == null) return null;

            // Despite the name this holds the latest problem run: with a Failed run at 10:00 in
            // one item and a FinishedFailed run at 12:00 in another, the 12:00 run and its item
            // win. Equal start times keep the run found first because the comparison is strict.
            BackupRun worst = null;
            foreach (var item in items)
            {
                // Items with no run list are treated as having no runs.
                var runs = item.Runs ?? new List<BackupRun>();
                foreach (var run in runs)
                {
                    if (!IsProblemStatus(run.Status)) continue;
                    if (worst == null || run.StartTime > worst.StartTime)
                    {
                        worst = run;
                        owner = item;
                    }
                }
            }

            return worst;
        }

        private void SetObservedItems(ObservableCollection<BackupItemVm> items)
        {
            // Same collection instance: returning here keeps handlers from being attached twice.
            if (ReferenceEquals(observedItems, items))
                return;

            // Detaches from the old collection and its items first, so they stop triggering
            // refreshes once replaced.
            if (observedItems != null)
            {
                observedItems.CollectionChanged -= OnObservedItemsChanged;
                foreach (var item in observedItems)
                    item.PropertyChanged -= OnItemPropertyChanged;
            }

            observedItems = items;

            // Passing null, as OnClosing does, only detaches.
            if (observedItems == null)
                return;

            observedItems.CollectionChanged += OnObservedItemsChanged;
            foreach (var item in observedItems)
                item.PropertyChanged += OnItemPropertyChanged;
        }

        private void OnObservedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // OldItems and NewItems are null for some collection actions; both are treated as
            // empty.
            foreach (var item in e.OldItems?.OfType<BackupItemVm>() ?? Enumerable.Empty<BackupItemVm>())
                item.PropertyChanged -= OnItemPropertyChanged;

            foreach (var item in e.NewItems?.OfType<BackupItemVm>() ?? Enumerable.Empty<BackupItemVm>())
                item.PropertyChanged += OnItemPropertyChanged;

            ScheduleRefresh();
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name means all properties changed, so it can include
            // Health.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(BackupItemVm.Health))
                ScheduleRefresh();
        }

        private void ScheduleRefresh()
        {
            GuiUtils.Invoke(() =>
            {
                RaiseSummaryChanged();
                // Only the health filter depends on a value items change on their own; text and
                // missed-run filters need no refresh here.
                if (filterHealth.HasValue)
                    ItemsView?.Refresh();
            }, true);
        }

        private void RaiseSummaryChanged()
        {
            RaisePropertyChanged(nameof(HasSummary));
            RaisePropertyChanged(nameof(IsAllSelected));
            RaisePropertyChanged(nameof(SummaryAllText));
            RaisePropertyChanged(nameof(SummaryHealthyText));
            RaisePropertyChanged(nameof(SummaryWarningText));
            RaisePropertyChanged(nameof(SummaryFailedText));
            RaisePropertyChanged(nameof(SummaryPausedText));
            RaisePropertyChanged(nameof(SummaryNeverRunText));
            RaisePropertyChanged(nameof(LastFailureText));
            RaisePropertyChanged(nameof(HasLastFailure));
        }

        public ICommand ToggleSearchCommand => new DelegateCommand(ToggleSearchVisibility);

        void TogglePause(BackupItemVm item)
        {
            // A paused item becomes Started and any other becomes Stopped; the model is then sent
            // to the service to be saved.
            item.Status = item.IsPaused ? BackupStatus.Started : BackupStatus.Stopped;
            BackupService.Update(item.Model);
        }

        async void ConfirmRunBackup(BackupItemVm item)
        {
            // The overlay is found before awaiting so the question appears over the item's own row
            // when possible.
            var overlay = FindItemOverlay(item);
            var messageVm = new TextMessageDialogViewModel(Loc.Get("STR_BACKUP_CONFIRM_RUN_NOW"),
                MessageBoxButton.YesNo, MessageBoxImage.Question);

            // Execution resumes here after the dialog closes, so Result holds the user's answer.
            await overlay.ShowDialog(messageVm);

            if (messageVm.Result == MessageBoxResult.Yes)
                BackupService.Run(item.Id);
        }

        SubDialogOverlay FindItemOverlay(BackupItemVm item)
        {
            SubDialogOverlay result = null;

            try
            {
                // ContainerFromItem yields null when the row has no generated container, and the
                // page-wide overlay is used instead.
                var itemInEditMode = Dialog.BackupList.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                if (itemInEditMode != null)
                    result = itemInEditMode.Template.FindName("PART_Dialog", itemInEditMode) as SubDialogOverlay;
            }
            catch (Exception ex)
            {
                /*ignore*/
            }

            // Falls back to the page overlay whenever no per-row overlay was found.
            return result ?? Dialog.DialogOverlay;
        }
        void EditBackup(BackupItemVm item)
        {
            // The wizard gets the page overlays and the full item list, not just the item being
            // edited.
            BackupWizards.OpenEdit(item, Dialog.DialogOverlay, Dialog.ConfirmOverlay, BackupViewModelService.Items);
        }
        void RenameBackup(BackupItemVm item)
        {
            BackupWizards.OpenRename(item, Dialog.DialogOverlay, Dialog.ConfirmOverlay);
        }

        void AddNewBackup()
        {
            BackupWizards.OpenAddNew(Dialog.DialogOverlay, Dialog.ConfirmOverlay, BackupViewModelService.Items);
        }

        void OpenCloudBrowser()
        {
            // Selects an existing browser tab rather than opening a second one.
            if (TabsControlManager.Instance.IsOpen(typeof(CloudBrowserViewModel)))
            {
                TabsControlManager.Instance.Select(typeof(CloudBrowserViewModel));
            }
            else
            {
                TabsControlManager.Instance.Open(new CloudBrowserViewModel().BuildUp(), null, true);
            }
        }
        protected override async Task OnLoaded()
        {
            // The service must finish loading before the filter is installed and the view
            // refreshed.
            await BackupViewModelService.Load();

            BackupViewModelService.SetFilter(FilterItem);
            ItemsView.Refresh();
            // Bindings may have read ItemsView before the view existed, so they are told to read
            // it again.
            RaisePropertyChanged(() => ItemsView);

            // Errors in sort, subscription or summary setup are logged and not rethrown, so the
            // loaded list still shows.
            try
            {
                RebuildSortMenu();
                SetObservedItems(BackupViewModelService.Items);
                Loc.Current.PropertyChanged += OnLocaleChanged;
                ScheduleRefresh();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Totals/summary setup failed");
            }
        }

        void OnLocaleChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only when the current locale object itself is replaced.
            if (e.PropertyName != nameof(Loc.Current)) return;

            GuiUtils.Invoke(() =>
            {
                // Summary texts and each item's localized texts are re-read on the UI thread in
                // the new language.
                RaiseSummaryChanged();
                foreach (var item in observedItems ?? Enumerable.Empty<BackupItemVm>())
                    item.RaiseLocalizedTextChanged();
            }, true);
        }

        protected override Task OnClosing(CancelEventArgs args)
        {
            // Removes the trigger subscriptions, item handlers and locale handler so none of them
            // fire after the page closes.
            TriggerService.UnsubscribeFromAll(this);
            SetObservedItems(null);
            Loc.Current.PropertyChanged -= OnLocaleChanged;
            return base.OnClosing(args);
        }

        /// <summary>
        /// View predicate; the active filters combine with AND. With text "doc" and health Failed,
        /// an item "Docs" whose Health is Warning stays hidden.
        /// </summary>
        bool FilterItem(object a)
        {
            var item = (BackupItemVm)a;
            var visible = true;
            if (!string.IsNullOrEmpty(FilterText))
            {
                visible = item.Name.ContainsCaseInsensitive(FilterText);
            }

            if (FilterByMissedBackups != null)
            {
                // Matches by Id, so the missed list need not hold the same objects as the items.
                visible = visible && FilterByMissedBackups.Any(i => i.Id == item.Id);
            }

            if (filterHealth.HasValue)
            {
                visible = visible && item.Health == filterHealth.Value;
            }

            return visible;
        }

        async void ConfirmRemoveBackup(BackupItemVm item)
        {
            var overlay = FindItemOverlay(item);
            var messageVm =
                new TextMessageDialogViewModel(Loc.Get("STR_BACKUP_CONFIRM_REMOVE"), MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

            await overlay.ShowDialog(messageVm);

            if (messageVm.Result == MessageBoxResult.Yes)
                BackupService.Remove(item.Id);
        }

        void ShowActivityLog(BackupItemVm item)
        {
            // A null command parameter falls back to the selected row; if both are null the
            // activity page opens with null id and name.
            var selected = item ?? selectedItem;
            ActivityPageVm.Open(ActivitySource.Backup, selected?.Id, selected?.Name);
        }

        void ShowBackupSettings()
        {
            TriggerService.Push(new ShowSettingsPageNotification
            {
                Page = typeof(DalmeLio.BackupSync.ViewModels.Backup.BackupSettingsVm)
            });
        }

        async void ShowStatusInfo(BackupItemVm item)
        {
            if (item is null) return;
            var status = item.BackupRunStatus;
            // Problem statuses go straight to the activity page scoped to this item and its latest
            // run; other statuses get an explanatory message box.
            if (IsProblemStatus(status))
            {
                ActivityPageVm.Open(ActivitySource.Backup, item.Id, item.Name).ApplyScope(ActivitySource.Backup, item.Id, item.Name, item.GetLatestRun()?.Id);
                return;
            }

            var overlay = FindItemOverlay(item);
            // A status outside the listed cases, including null, is reported as not run.
            var (text, icon) = status switch
            {
                BackupRunStatus.Saving => (Loc.Get("STR_BACKUP_RESULT_SAVING"), MessageBoxImage.Information),
                BackupRunStatus.Finished => (Loc.Get("STR_BACKUP_RESULT_SUCCESS"), MessageBoxImage.Information),
                BackupRunStatus.Scan => (Loc.Get("STR_BACKUP_RESULT_VERIFY"), MessageBoxImage.Information),
                BackupRunStatus.Failed => (Loc.Get("STR_BACKUP_RESULT_ERROR"), MessageBoxImage.Exclamation),
                BackupRunStatus.SyncFinished => (Loc.Get("STR_BACKUP_RESULT_INCOMPLETE"), MessageBoxImage.Error),
                BackupRunStatus.FinishedFailed => (Loc.Get("STR_BACKUP_RESULT_FAILED"), MessageBoxImage.Exclamation),
                _ => (Loc.Get("STR_BACKUP_NOT_RUN"), MessageBoxImage.Question)
            };

            var messageVm = new TextMessageDialogViewModel(text, MessageBoxButton.OK, icon);
            await overlay.ShowDialog(messageVm);
        }

        /// <summary>
        /// Exactly three statuses count as problems; null is not one of them.
        /// </summary>
        static bool IsProblemStatus(BackupRunStatus? status) => status is BackupRunStatus.Failed or BackupRunStatus.FinishedFailed or BackupRunStatus.SyncFinished;

        void ShowHistory(BackupItemVm item)
        {
            var history = new BackupHistoryDialogVm(item).BuildUp();
            Dialog.DialogOverlay.ShowDialog(history.AsTitleDialog());
        }
        #endregion

        void ClearMissedRunsFilter()
        {
            FilterByMissedBackups = null;
            ItemsView.Refresh();
            RaisePropertyChanged(nameof(FilterByMissedBackups));
            RaisePropertyChanged(nameof(IsFilterActive));
        }

        void RunMissedBackups()
        {
            // Starts every listed backup without clearing the list, then hides the run button.
            foreach (var item in FilterByMissedBackups ?? new List<BackupItem>())
            {
                BackupService.Run(item.Id);
            }
            Dialog.RunButton.Visibility = Visibility.Collapsed;
        }

        void ClearAllFilters()
        {
            // Going through the properties makes each clear raise its own notifications and view
            // refresh.
            FilterText = null;
            FilterByHealth = null;
            ClearMissedRunsFilter();
        }

        void SetSortBy(JobSortBy sortBy)
        {
            // Writes the choice into the settings object, then re-sorts and refreshes the menu
            // from it.
            GetBackupSettings().SortBy = sortBy;
            RebuildSortMenu();
        }

        void SetSortDirection(JobSortDirection sortDirection)
        {
            GetBackupSettings().SortDirection = sortDirection;
            RebuildSortMenu();
        }

        void ToggleHealthFilter(RunHealth health)
        {
            // Choosing the active health again clears it: Failed then Failed leaves no health
            // filter.
            FilterByHealth = filterHealth == health ? null : health;
        }

        void ClearHealthFilter() => FilterByHealth = null;

        /// <summary>
        /// Opens the activity page scoped to the item owning the most recent failure, selecting
        /// that failed run.
        /// </summary>
        void OpenLastFailure()
        {
            var failure = FindLatestFailedRun(out var owner);
            // Both values come from the same scan, so the run opened belongs to the item opened.
            if (failure == null || owner == null) return;
            ActivityPageVm.Open(ActivitySource.Backup, owner.Id, owner.Name).ApplyScope(ActivitySource.Backup, owner.Id, owner.Name, failure.Id);
        }

        void ToggleSearchVisibility()
        {
            IsSearchVisible = !IsSearchVisible;
            // Hiding the search box also clears its text, so a hidden search no longer filters the
            // list.
            if (!IsSearchVisible) FilterText = null;
        }
        #endregion
    }
}
