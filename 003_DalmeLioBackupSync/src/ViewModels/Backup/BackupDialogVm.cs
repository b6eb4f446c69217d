/*
 * View model for the backup list dialog. It loads items through BackupViewModelService and exposes
 * that service's collection view. On top of the view it adds a name search, an optional
 * missed-runs restriction and a stored sort order. Row commands ask for confirmation in the row's
 * own sub-dialog overlay where one exists, then call IBackupRequestsService to run, stop, pause or
 * remove a backup. Edit, rename and add open wizards on the dialog's first overlay and pass the
 * second overlay for nested pickers. OnLoaded must finish loading before the filter, sort and
 * language handler are attached, and OnClosing detaches them.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Models.Activity;
using DalmeLio.Models.Backup;
using DalmeLio.Models.Jobs;
using DalmeLio.Dialogs.Extras.ViewModels.Activity;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.Requests.Services;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalmeLio.BackupSync.ViewModels.Backup.Dialogs;
using DalmeLio.BackupSync.ViewModels.Backup.Wizard;
using DalmeLio.BackupSync.Views.Backup;
using MenuItem = NeatView.Misc.MenuItem;
using Message = System.Windows.MessageBox;
using DalmeLio.BackupSync;
using DalmeLio.Dialogs.Extras.Presentation;

namespace DalmeLio.BackupSync.ViewModels.Backup;

internal class BackupDialogVm : DialogViewModel<BackupDialog> {
    private readonly BackupBrowserItemVm _item;

    [Obfuscation(Exclude = true, Feature = "renaming")]
    public IBackupRequestsService BackupService { get; set; }

    [Obfuscation(Exclude = true, Feature = "renaming")]
    public ITriggerService TriggerService { get; set; }

    [Obfuscation(Exclude = true, Feature = "renaming")]
    public BackupViewModelService BackupViewModelService { get; set; }

    [Obfuscation(Exclude = true, Feature = "renaming")]
    public ISettingsService SettingsService { get; set; }

    public BackupDialogVm() {
    }

    /// <summary>
    /// Null until BackupViewModelService has been set. OnLoaded raises a change for this property
    /// after Load, so bindings re-read the view.
    /// </summary>
    public ICollectionView ItemsView => BackupViewModelService?.View;

    /// <summary>
    /// Each read of a command property builds a new DelegateCommand, and the handler receives the
    /// row's BackupItemVm as its parameter.
    /// </summary>
    public ICommand RemoveCommand {
        get { return new DelegateCommand<BackupItemVm>(OnRemove); }
    }

    public ICommand RenameCommand {
        get { return new DelegateCommand<BackupItemVm>(OnRename); }
    }

    public ICommand EditCommand {
        get { return new DelegateCommand<BackupItemVm>(OnEdit); }
    }

    public ICommand RunNowCommand {
        // Enabled only for an Idle item. A null parameter gives a null status, which is not Idle,
        // so the command is disabled.
        get { return new DelegateCommand<BackupItemVm>(OnRunNow, a => a?.Status == BackupStatus.Idle); }
    }

    public ICommand StopCommand {
        // Enabled only while the item's status is InProgress, the mirror of RunNowCommand.
        get { return new DelegateCommand<BackupItemVm>(OnStop, a => a?.Status == BackupStatus.InProgress); }
    }

    public ICommand TogglePauseCommand {
        // Allowed in every status except InProgress, so a running backup cannot be paused or
        // resumed from here.
        get { return new DelegateCommand<BackupItemVm>(OnTogglePause, a => a?.Status != BackupStatus.InProgress); }
    }

    public ICommand ShowSettingsPageCommand {
        get { return new DelegateCommand(OnShowSettingsPage); }
    }

    public ICommand ShowLogCommand {
        get { return new DelegateCommand<BackupItemVm>(OnShowLog); }
    }

    public ICommand AddNewCommand {
        get { return new DelegateCommand(OnAddNew); }
    }

    public ICommand ClearMissedRunsFilterCommand {
        get { return new DelegateCommand(OnClearMissedRunsFilter); }
    }

    public ICommand RunMissedRunBackupsCommand {
        get { return new DelegateCommand(OnRunMissedRunBackups); }
    }

    public ICommand ShowStatusInfoCommand {
        get { return new DelegateCommand<BackupItemVm>(OnShowStatusInfo); }
    }

    public ICommand ShowHistoryCommand {
        get { return new DelegateCommand<BackupItemVm>(OnShowHistory); }
    }

    /// <summary>
    /// When set, dialog opens in a filtered state. Used as an action to run all backups affected
    /// </summary>
    public List<BackupItem> FilterByMissedBackups { get; set; }

    /// <summary>
    /// An item that reports IsPaused goes back to Idle; any other status becomes Paused. The new
    /// status is set on the view model, then sent to BackupService.Update through the item's model
    /// so the service stores it.
    /// </summary>
    private void OnTogglePause(BackupItemVm obj) {
        if (obj.IsPaused)
            obj.Status = BackupStatus.Idle;
        else
            obj.Status = BackupStatus.Paused;

        BackupService.Update(obj.Model);
    }

    private BackupItemVm _selectedItem;
    public BackupItemVm SelectedItem {
        get { return _selectedItem; }
        set {
            // Equal assignments return early, so no redundant PropertyChanged is raised.
            if (Equals(value, _selectedItem)) return;
            _selectedItem = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Called as an async void command handler. The question is shown in the row's overlay (see
    /// GetItemDialog), and the backup starts only when the result is Yes; any other result leaves
    /// it untouched.
    /// </summary>
    private async void OnRunNow(BackupItemVm vm) {
        SubDialogOverlay d = GetItemDialog(vm);
        TextMessageDialogViewModel dlg = new(Loc.Get("Backup.Main.RunNow.Confirm"), MessageBoxButton.YesNo, MessageBoxImage.Question);
        await d.ShowDialog(dlg);

        if (dlg.Result == MessageBoxResult.Yes) {
            BackupService.Run(vm.Id);
        }
    }

    private void OnStop(BackupItemVm vm) {
        BackupService.Stop(vm.Id);
    }

    /// <summary>
    /// Returns the dialog container for a specific item's ListBoxItem template.
    /// Falls back to the main dialog container if template is unavailable.
    /// </summary>
    private SubDialogOverlay GetItemDialog(BackupItemVm vm) {
        SubDialogOverlay d = null;
        try {
            // ContainerFromItem returns null when the row has no generated container, for example
            // when it is scrolled out of a virtualized list. The cast and FindName sit inside the
            // try, so any failure also falls through to the dialog-wide overlay.
            ListBoxItem item = (ListBoxItem)Dialog.ListView.ItemContainerGenerator.ContainerFromItem(vm);
            if (item != null) {
                d = item.Template.FindName("PART_SubDialogOverlay", item) as SubDialogOverlay;
            }
        }
        catch (Exception) {
            // ignored
        }

        return d ?? Dialog.SubDialogOverlay;
    }

    private string _filterText;
    public string FilterText {
        get { return _filterText; }
        set {
            if (value == _filterText) return;
            _filterText = value;
            // The view is refreshed before the notifications, so the list already reflects the new
            // text. IsSearchActive and IsFilterActive are derived from FilterText and need their
            // own notifications.
            GuiUtils.Invoke(() => ItemsView?.Refresh());
            RaisePropertyChanged();
            RaisePropertyChanged(() => IsSearchActive);
            RaisePropertyChanged(() => IsFilterActive);
        }
    }

    /// <summary>
    /// True when the search box contains text.
    /// </summary>
    public bool IsSearchActive => !string.IsNullOrEmpty(FilterText);

    private bool _isSearchVisible;
    /// <summary>
    /// Search box visibility. Hidden by default; toggled by the search button.
    /// Closing (hiding) the box clears any text so the filter is removed.
    /// </summary>
    public bool IsSearchVisible {
        get { return _isSearchVisible; }
        private set {
            if (_isSearchVisible == value) return;
            _isSearchVisible = value;
            RaisePropertyChanged();
        }
    }

    public ICommand ToggleSearchCommand {
        get {
            return new DelegateCommand(() => {
                // Showing the box keeps any existing text; only hiding it clears the text.
                IsSearchVisible = !IsSearchVisible;
                if (!IsSearchVisible)
                    FilterText = null; // clearing the text re-applies the filter
            });
        }
    }

    /// <summary>
    /// True while either filter narrows the list. For example, an empty search with a non-null
    /// missed-backups list still counts as active.
    /// </summary>
    public bool IsFilterActive => IsSearchActive || FilterByMissedBackups != null;

    public ICommand ClearFiltersCommand {
        get {
            return new DelegateCommand(() => {
                FilterText = null;
                // The text is cleared first, which causes one refresh, then the missed-runs list,
                // which causes a second refresh and its own notifications.
                OnClearMissedRunsFilter();
            });
        }
    }

    /// <summary>
    /// Fetched from SettingsService on every access. The sort commands write SortBy and
    /// SortDirection onto the returned object, and ApplySort reads them back through this same
    /// property.
    /// </summary>
    private SettingsBackup BackupSettings => SettingsService.GetSettings<SettingsBackup>();

    /// <summary>
    /// Backs the gear popup's ItemsSource. Re-raised when the sort state changes
    /// so the checked marks are updated.
    /// </summary>
    public IEnumerable SortItems => GetSortItems();

    public ICommand ChangeSortByCommand {
        get {
            // sortBy is the command parameter. ApplySort then rebuilds the view's sort and
            // re-raises the popup items so the check marks move.
            return new DelegateCommand<JobSortBy>(sortBy => {
                BackupSettings.SortBy = sortBy;
                ApplySort();
            });
        }
    }

    public ICommand ChangeSortDirectionCommand {
        get {
            return new DelegateCommand<JobSortDirection>(direction => {
                BackupSettings.SortDirection = direction;
                ApplySort();
            });
        }
    }

    /// <summary>
    /// An iterator, so each enumeration creates new MenuItems whose IsChecked reflects the settings
    /// at that moment; this is why raising SortItems updates the marks. The order is four sort
    /// fields, a separator, then the two directions.
    /// </summary>
    private IEnumerable GetSortItems() {
        yield return SortByItem(JobSortBy.Name, "Common.Sort.Name", "SortNameIcon");
        yield return SortByItem(JobSortBy.DateAdded, "Common.Sort.DateAdded", "SortDateIcon");
        yield return SortByItem(JobSortBy.LastRun, "Common.Sort.LastRun", "SortDateIcon");
        yield return SortByItem(JobSortBy.Health, "Common.Sort.Status", "SortTypeIcon");
        yield return MenuItemFactory.CreateSeparator();
        yield return DirectionItem(JobSortDirection.Ascending, "Common.Sort.Ascending", "SortAscendingIcon");
        yield return DirectionItem(JobSortDirection.Descending, "Common.Sort.Descending", "SortDescendingIcon");
    }

    private MenuItem SortByItem(JobSortBy sortBy, string key, string icon) {
        var item = MenuItemFactory.Create(Loc.Get(key), ChangeSortByCommand, FlatIcon.Get(icon), sortBy);
        // Checked when it matches the stored SortBy. DirectionItem does the same for
        // SortDirection.
        item.IsChecked = BackupSettings.SortBy == sortBy;
        return item;
    }

    private MenuItem DirectionItem(JobSortDirection direction, string key, string icon) {
        var item = MenuItemFactory.Create(Loc.Get(key), ChangeSortDirectionCommand, FlatIcon.Get(icon), direction);
        item.IsChecked = BackupSettings.SortDirection == direction;
        return item;
    }

    private void ApplySort() {
        var view = ItemsView;
        if (view == null) return;

        // DateAdded and any unlisted value fall to the default arm. Example: SortBy Health with
        // Descending yields SortDescription("HealthSortOrder", Descending).
        string property = BackupSettings.SortBy switch {
            JobSortBy.Name => nameof(BackupItemVm.Name),
            JobSortBy.LastRun => nameof(BackupItemVm.LastRun),
            JobSortBy.Health => nameof(BackupItemVm.HealthSortOrder),
            _ => nameof(BackupItemVm.DateAdded)
        };

        var direction = BackupSettings.SortDirection == JobSortDirection.Ascending
            ? ListSortDirection.Ascending
            : ListSortDirection.Descending;

        void Apply() {
            // DeferRefresh batches the Clear and the Add, so the view re-sorts once when the block
            // ends instead of refreshing for each change.
            using (view.DeferRefresh()) {
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(new SortDescription(property, direction));
            }
        }

        // Apply is a local function, so the captured view, property and direction reach
        // GuiUtils.Invoke as a single action.
        GuiUtils.Invoke(Apply);

        // Re-evaluate the gear popup's checked indicators (plain enumerable, not observable).
        RaisePropertyChanged(() => SortItems);
    }

    private void OnEdit(BackupItemVm obj) {
        // Edit seeds the context with the existing item and starts at the source/target page,
        // which receives the full Items collection. The wizard is shown on SubDialogOverlay, while
        // SubDialogOverlay2 is the overlay stored on the context.
        AddNewWizardContext ctx = new(obj) { Overlay = Dialog.SubDialogOverlay2 };
        ctx.WizardDialog = new WizardViewModel(new SourceTargetItemsPageVm(ctx, BackupViewModelService.Items).BuildUp());
        WizardDialogViewModel wizard = new(ctx);
        Dialog.SubDialogOverlay.ShowDialog(wizard);
    }

    private void OnRename(BackupItemVm obj) {
        AddNewWizardContext ctx = new(obj) { Overlay = Dialog.SubDialogOverlay2 };
        // Rename builds a wizard whose only page is the finalize page.
        ctx.WizardDialog = new WizardViewModel(new FinalizePageWizardVm(ctx).BuildUp());
        WizardDialogViewModel wizard = new(ctx);
        Dialog.SubDialogOverlay.ShowDialog(wizard);
    }

    private void OnAddNew() {
        // Uses the parameterless context, unlike edit and rename, which pass the existing item.
        AddNewWizardContext ctx = new() { Overlay = Dialog.SubDialogOverlay2 };
        ctx.WizardDialog = new WizardViewModel(new SourceTargetItemsPageVm(ctx, BackupViewModelService.Items).BuildUp());
        WizardDialogViewModel wizard = new(ctx);
        Dialog.SubDialogOverlay.ShowDialog(wizard);
    }

    protected override async Task OnLoaded() {
        // Load must complete first, because the filter, the Refresh and the sort all act on the
        // view the service exposes afterwards.
        await BackupViewModelService.Load();

        // Display-only search filter
        BackupViewModelService.SetFilter(Filter);
        ItemsView.Refresh();
        // ItemsView reads through to the service, so bindings are told to re-read it now that Load
        // has run.
        RaisePropertyChanged(() => ItemsView);

        // Apply the persisted gear-popup ordering. Non-critical: a failure here
        // must not abort the dialog load.
        try {
            // If ApplySort throws, the language subscription on the next line is skipped as well,
            // and the exception is only logged.
            ApplySort();
            // Refresh the localized texts of the items when the language changes
            Loc.Current.PropertyChanged += OnLocChanged;
        }
        catch (Exception e) {
            Serilog.Log.Error(e, "Backup dialog ordering");
        }
    }

    private void OnLocChanged(object sender, PropertyChangedEventArgs e) {
        // "Item[]" is the indexer change name, raised when the localized strings change; other
        // property changes are ignored. A null service or item list is treated as empty.
        if (e.PropertyName != "Item[]") return;
        GuiUtils.Invoke(() => {
            foreach (BackupItemVm t in BackupViewModelService?.Items ?? Enumerable.Empty<BackupItemVm>()) {
                t.RaiseLocalizedTextChanged();
            }
        });
    }

    protected override Task OnClosing(CancelEventArgs args) {
        // Detaches from the trigger service and from Loc.Current before the base closing runs.
        // Without this, the handler added in OnLoaded would keep this instance reachable from
        // Loc.Current.
        TriggerService.UnsubscribeFromAll(this);
        Loc.Current.PropertyChanged -= OnLocChanged;
        return base.OnClosing(args);
    }

    private bool Filter(object obj) {
        // The view is expected to hold only BackupItemVm objects, so the cast is direct. The two
        // filters combine with AND, and the missed-runs list is matched by Name, not Id. Example:
        // text "doc" with list [Docs]: "Docs" passes, "Documents" fails the list check, and
        // "Photos" fails the text check.
        BackupItemVm vm = (BackupItemVm)obj;
        bool pass = true; // if no filter text pass all
        if (!string.IsNullOrEmpty(FilterText)) {
            pass = vm.Name.ContainsCaseInsensitive(FilterText);
        }

        if (FilterByMissedBackups != null) {
            pass = pass && FilterByMissedBackups.Any(c => c.Name == vm.Name);
        }

        return pass;
    }

    private async void OnRemove(BackupItemVm backupItem) {
        // Same confirmation flow as OnRunNow; BackupService.Remove runs only on Yes.
        SubDialogOverlay d = GetItemDialog(backupItem);
        TextMessageDialogViewModel dlg = new(Loc.Get("Backup.Main.Remove.Confirm"), MessageBoxButton.YesNo, MessageBoxImage.Question);
        await d.ShowDialog(dlg);

        if (dlg.Result == MessageBoxResult.Yes) {
            BackupService.Remove(backupItem.Id);
        }
    }

    private void OnShowLog(BackupItemVm vm) {
        // With a null parameter the selected item is used. If that is also null, the activity page
        // opens with a null id and name.
        BackupItemVm target = vm ?? _selectedItem;
        ActivityPageVm.Open(ActivitySource.Backup, target?.Id, target?.Name);
    }
    private void OnShowSettingsPage() {
        // Pushes a notification that names BackupSettingsVm as the page, instead of opening the
        // settings page directly.
        TriggerService.Push(new ShowSettingsPageNotification { Page = typeof(BackupSettingsVm) });
    }

    private async void OnShowStatusInfo(BackupItemVm vm) {
        if (vm == null)
            return;

        // A null status is not a problem status and ends in the Unknown arm of the switch below.
        BackupRunStatus? status = vm.BackupRunStatus;
        // Problem runs open the activity log scoped to the latest run; all others show a message.
        if (IsProblem(status)) {
            // Error, SuccessWithErrors and Interrupted open the activity page scoped to the latest
            // run's id, or to null when GetLatestRun returns none.
            ActivityPageVm.Open(ActivitySource.Backup, vm.Id, vm.Name)
                .ApplyScope(ActivitySource.Backup, vm.Id, vm.Name, vm.GetLatestRun()?.Id);
            return;
        }

        // All other statuses get an OK message in the row's overlay, with an icon chosen per
        // status.
        var d = GetItemDialog(vm);
        (string Message, MessageBoxImage Image) info = status switch {
            BackupRunStatus.NotRun => (Loc.Get("Backup.Main.Status.NotRun"), MessageBoxImage.Asterisk),
            BackupRunStatus.InProgress => (Loc.Get("Backup.Main.Status.InProgress"), MessageBoxImage.Asterisk),
            BackupRunStatus.Success => (Loc.Get("Backup.Main.Status.Success"), MessageBoxImage.Asterisk),
            BackupRunStatus.SuccessWithErrors => (Loc.Get("Backup.Main.Status.SuccessWithErrors"), MessageBoxImage.Exclamation),
            BackupRunStatus.Error => (Loc.Get("Backup.Main.Status.Error"), MessageBoxImage.Hand),
            BackupRunStatus.Interrupted => (Loc.Get("Backup.Main.Status.Interrupted"), MessageBoxImage.Exclamation),
            _ => (Loc.Get("Backup.Main.Status.Unknown"), MessageBoxImage.Question)
        };

        var dlg = new TextMessageDialogViewModel(info.Message, MessageBoxButton.OK, info.Image);
        await d.ShowDialog(dlg);
    }

    private static bool IsProblem(BackupRunStatus? status) {
        return status == BackupRunStatus.Error ||
               status == BackupRunStatus.SuccessWithErrors ||
               status == BackupRunStatus.Interrupted;
    }

    private void OnShowHistory(BackupItemVm obj) {
        BackupHistoryDialogVm baseDialog =
            new BackupHistoryDialogVm(obj).BuildUp();
        // The history dialog is wrapped as a titled dialog and shown on the main overlay rather
        // than the row's.
        Dialog.SubDialogOverlay.ShowDialog(DialogsUtil.AsTitleDialog(baseDialog, true));
    }

    private void OnClearMissedRunsFilter() {
        // With the list set to null, Filter skips the name-list check, so the refresh re-admits
        // every item that passes the text filter.
        FilterByMissedBackups = null;
        ItemsView.Refresh();
        RaisePropertyChanged(() => FilterByMissedBackups);
        RaisePropertyChanged(() => IsFilterActive);
    }

    private void OnRunMissedRunBackups() {
        // Each listed backup is started by Id, and a null list runs nothing. The button is
        // collapsed afterwards in either case.
        foreach (BackupItem item in FilterByMissedBackups ?? new List<BackupItem>()) {
            BackupService.Run(item.Id);
        }

        Dialog.RunMissedBackupsButton.Visibility = Visibility.Collapsed;
    }
}
