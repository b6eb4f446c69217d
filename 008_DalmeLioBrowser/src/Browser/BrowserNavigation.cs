/*
 * Drives folder navigation for a browser view model: opening folders, going back, forward, up and
 * home, jumping via breadcrumbs, refreshing and stopping. Navigate is the central path. It stops
 * loads in flight, opens the folder through the browser's content and swaps any in-browser dialog.
 * It then updates history, raises change notifications and reselects the folder just left. The
 * command handlers all end in Navigate; breadcrumb and up derive a target path from the current
 * folder's full name, try history first and then the connection manager. Failures other than
 * cancellation are classified, shown in a dialog and, when not reportable, lead back to the home
 * folder.
 */
using DalmeLio.Browser.Args;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace DalmeLio.Browser.Browser {
    public class BrowserNavigation : ViewModelBase {
        private readonly BrowserViewModel _browser;
        /// <summary>
        /// Folders whose Navigate call has not finished yet; OnStopNavigation stops each of them,
        /// so starting a new navigation cancels overlapping loads.
        /// </summary>
        private readonly List<BrowserItemViewModel> _currentlyLoadingFolders;
        /// <summary>
        /// Dialog shown inside the browser for the current dialog-backed folder; it is closed after
        /// the next successful open, or replaced via SetCurrentDialog.
        /// </summary>
        private DialogViewModel? _currentDialog;
        /// <summary>
        /// Virtual path root for search results; matched either exactly or as a prefix followed by
        /// '/'.
        /// </summary>
        private const string SearchResultsPath = "/Search results";

        public BrowserNavigation(BrowserViewModel browser) {
            _browser = browser;
            _currentlyLoadingFolders = new List<BrowserItemViewModel>();

            NavigationHistory = new NavigationHistoryCollection<BrowserItemViewModel>();

            NavigateHomeCommand = new RelayCommand(OnNavigateHome);
            NavigateForwardCommand = new RelayCommand(OnNavigateForward, OnCanNavigateForward);
            NavigateBackwardCommand = new RelayCommand(OnNavigateBackward, OnCanNavigateBackward);
            NavigateUpCommand = new RelayCommand(OnNavigateUp, OnCanNavigateUp);
            StopActionCommand = new RelayCommand(OnStopNavigation);
            BreadCrumbNavigationCommand = new RelayCommand<int>(OnBreadCrumbNavigation);
            RefreshCommand = new RelayCommand(Refresh);
        }

        /// <summary>
        /// The getter dereferences CurrentFolder and its Account with the null-forgiving operator,
        /// so callers need both to be set.
        /// </summary>
        private ConnectionManagerBase? Manager {
            get { return ConnectionManagerProvider.GetConnectionManager(_browser.Content.CurrentFolder!.Account!); }
        }

        public RelayCommand NavigateHomeCommand { get; set; }
        public RelayCommand NavigateUpCommand { get; set; }
        public RelayCommand NavigateForwardCommand { get; set; }
        public RelayCommand NavigateBackwardCommand { get; set; }
        public RelayCommand StopActionCommand { get; set; }
        public RelayCommand<int> BreadCrumbNavigationCommand { get; set; }
        public RelayCommand RefreshCommand { get; set; }

        /// <summary>
        /// Notified again after every completed navigation in OnNavigated.
        /// </summary>
        public bool IsRootFolderOpened => _browser.Content.CurrentFolder?.ID == "ROOT";

        /// <summary>
        /// Holds the list of folders that were navigated to.
        /// </summary>
        public NavigationHistoryCollection<BrowserItemViewModel> NavigationHistory { get; }

        /// <summary>
        /// Whether to offset bread crumb indexes by 1 or not.
        /// When a named root folder is used as the base folder, 
        /// the index must be adjusted to not include this folder. 
        /// Because on the address line we will want
        ///  to navigate to SubFolderOfRootFolder instead of "RootFolder/SubFolderOfRootFolder".
        /// </summary>
        public bool AdjustIndexForNamedRootFolder { get; set; }

        public event EventHandler<NavigatedEventArgs>? Navigated;

        public async Task Navigate(BrowserItemViewModel folder, NavigationType navType = NavigationType.NewFolder) {
            if (folder == null) {
                Log.Warning("Couldn't get folder to open, navigation canceled", navType);
                return;
            }

            // A dialog-backed folder can veto opening through OpenGate; a null gate lets it open.
            if (folder is BrowserDialogItemViewModel bdm
                && bdm.OpenGate != null
                && bdm.OpenGate() == false) {
                return;
            }

            // Prior loads are stopped before this folder is registered, so the stop does not hit
            // the folder about to load.
            OnStopNavigation();
            _currentlyLoadingFolders.Add(folder);
            try {
                FileEntryBase? folderGoingTo = null;
                var folderComing = _browser.Content.CurrentFolder;

                // Going back, or moving to the direct parent of the current folder, remembers the
                // folder being left so it is selected in the new listing; for example going from
                // /a/b to /a selects b.
                if (navType == NavigationType.Backward || IsDirectParent(folder, folderComing)) {
                    folderGoingTo = folderComing.Model;
                }

                await _browser.Content.OpenFolder(folder, navType == NavigationType.Refresh);

                // The previous dialog is closed only after the open succeeds; a failed or
                // cancelled open leaves it in place.
                if (_currentDialog != null) {
                    await _currentDialog.CloseDialog();
                    _currentDialog = null;
                }

                if (folder is BrowserDialogItemViewModel idm) {
                    _currentDialog = idm.CreateDialog();
                    _browser.ShowInBrowserDialog(_currentDialog);
                }

                folder.OnOpenedInBrowser();
                NavigationHistory.Update(folder, navType);
                OnNavigated();
                // folderGoingTo stays null for other navigation types, so the list can hold a
                // single null entry.
                _browser.SelectItems(new List<FileEntryBase?> { folderGoingTo });
            }
            catch (Exception ex) {
                // Cancellations, such as those caused by OnStopNavigation, are dropped silently;
                // any other failure is reported on the UI thread.
                if (ex.GetOriginalException() is OperationCanceledException == false) {
                    GuiUtils.Invoke(() => {
                        OnNavigationFailed(folder, ex);
                    }, valuable: true);
                }
            }
            finally {
                // Runs on success, failure and cancellation, so the list holds only navigations
                // still in flight.
                _currentlyLoadingFolders.Remove(folder);
            }
        }

        public void SetCurrentDialog(DialogViewModel vm) {
            _currentDialog = vm;
        }

        private void OnNavigated() {
            ((ObservableObject)_browser).RaisePropertyChanged(nameof(BrowserViewModel.Title));
            ((ObservableObject)_browser).RaisePropertyChanged(nameof(BrowserViewModel.Icon));
            ((ObservableObject)_browser).RaisePropertyChanged(nameof(BrowserViewModel.ToolBarButtons));

            GuiUtils.Invoke(() => _browser.IsBusy = false, valuable: true);

            _browser.Search.RefreshProperties();
            _browser.ItemProperties.Refresh();

            RaisePropertyChanged(() => IsRootFolderOpened);

            GuiUtils.Invoke(() => {
                NavigateHomeCommand.RaiseCanExecuteChanged();
                NavigateBackwardCommand.RaiseCanExecuteChanged();
                NavigateUpCommand.RaiseCanExecuteChanged();
                NavigateForwardCommand.RaiseCanExecuteChanged();
                StopActionCommand.RaiseCanExecuteChanged();
                BreadCrumbNavigationCommand.RaiseCanExecuteChanged();
                RefreshCommand.RaiseCanExecuteChanged();
            }, valuable: true);

            _browser.FocusV1();

            // Subscriber exceptions are swallowed; otherwise they would reach Navigate's catch
            // block and report a completed navigation as a failed one.
            try {
                Navigated?.Invoke(this, new NavigatedEventArgs());
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// True only when both items have models, are different instances, share an account ID, the
        /// child has a non-empty full name, and the parent of that name equals the candidate's full
        /// name.
        /// </summary>
        private static bool IsDirectParent(BrowserItemViewModel candidate, BrowserItemViewModel child) {
            if (candidate?.Model == null || child?.Model == null || candidate == child) {
                return false;
            }

            if (candidate.Model.AccountId != child.Model.AccountId || string.IsNullOrEmpty(child.FullName)) {
                return false;
            }

            return CommonHelper.GetParent(child.FullName) == candidate.FullName;
        }

        /// <summary>
        /// For example "/Search results/x" matches, while "/Search resultsX" does not.
        /// </summary>
        private static bool IsSearchResultsPath(string path) {
            return path == SearchResultsPath || path.StartsWith(SearchResultsPath + "/");
        }

        /// <summary>
        /// Rebuilds the path from the first index + 1 segments of the current path. For "/a/b/c"
        /// the segments are "", "a", "b", "c"; index 1 gives "/" after the first pass and "/a"
        /// after the second, while index 0 gives "/". With the named root flag, index 0 becomes 1,
        /// skipping the root segment.
        /// </summary>
        private void OnBreadCrumbNavigation(int index) {
            if (AdjustIndexForNamedRootFolder) {
                index += 1;
            }

            var formattedPath = GetCurrentPath();
            var folders = formattedPath.Split('/');
            formattedPath = string.Empty;

            for (int i = 0; i <= index; i++) {
                formattedPath = formattedPath.TrimEnd('/') + "/" + folders[i];
            }

            // The most recent history item with that exact path is preferred, so an existing view
            // model is reused.
            var folderToGo = NavigationHistory.History.LastOrDefault(x => x.FullName == formattedPath);

            // Fallback: search results are displayed transiently under "/Search results/...",
            // so switching back to other toolbar/address states can lose that exact history item.
            if (folderToGo == null && formattedPath == SearchResultsPath) {
                folderToGo = NavigationHistory.History.LastOrDefault(x => x is SearchResultsFolderViewModel);
            }

            // A search results path that is not in history is not looked up through the connection
            // manager; the breadcrumb click does nothing.
            if (folderToGo == null && IsSearchResultsPath(formattedPath)) {
                return;
            }

            if (folderToGo == null && Manager != null) {
                var item = Manager.GetItemByPath(formattedPath, true);
                folderToGo = _browser.CreateItem(item);
            }

            // Clicking the current folder does nothing; Navigate is not awaited, and its own catch
            // block handles failures.
            if (folderToGo != null && folderToGo != _browser.Content.CurrentFolder) {
                Navigate(folderToGo);
            }
        }

        private bool OnCanNavigateBackward() {
            return NavigationHistory.GetPreviousItem() != null;
        }

        private bool OnCanNavigateForward() {
            return NavigationHistory.GetNextItem() != null;
        }

        /// <summary>
        /// For "/a/b/c" there are 4 segments, so breadcrumb index 2 rebuilds "/a/b". With the named
        /// root flag the index is 1, which OnBreadCrumbNavigation shifts back to 2, giving the same
        /// path.
        /// </summary>
        private async void OnNavigateUp() {
            try {
                var currentPath = GetCurrentPath();
                if (string.IsNullOrEmpty(currentPath)) {
                    return;
                }

                if (currentPath == "/") {
                    OnNavigateHome();
                    return;
                }

                var folders = currentPath.Split('/');
                var index = folders.Length;
                if (AdjustIndexForNamedRootFolder) {
                    index--;
                }

                if (index >= 2) {
                    OnBreadCrumbNavigation(index - 2);
                }
            }
            catch (Exception ex) {
                // Being async void, the method catches everything here and shows an error dialog
                // instead of letting the exception escape the command.
                await _browser.ShowSubDialog(DialogsUtil.ErrorV2(ex, button: "OK")!);
            }
        }

        private void OnNavigateBackward() {
            // CanExecute ensures a previous item exists; if it is null anyway, Navigate logs a
            // warning and returns.
            Navigate(NavigationHistory.GetPreviousItem()!, NavigationType.Backward);
        }

        private void OnNavigateForward() {
            Navigate(NavigationHistory.GetNextItem()!, NavigationType.Forward);
        }

        private void OnNavigateHome() {
            if (_browser.Content.CurrentFolder != _browser.Content.HomeFolder) {
                Navigate(_browser.Content.HomeFolder!);
            }
        }

        /// <summary>
        /// Reportable failures are logged as errors and shown with exception details; expected ones
        /// are logged as information, shown as a warning, and the browser then leaves the folder.
        /// </summary>
        private async void OnNavigationFailed(BrowserItemViewModel folder, Exception ex) {
            try {
                var failure = FileOperationFailureClassifier.Classify(ex);
                if (failure.IsReportable) {
                    Log.Error(ex, "Failed to open folder {Folder} on {Provider}.", folder?.Name, folder?.Account?.ProviderName);
                }
                else {
                    Log.Information(
                        "Suppressed expected folder open issue for {Folder} on {Provider}. Kind: {Kind}. Message: {Message}.",
                        folder?.Name,
                        folder?.Account?.ProviderName,
                        failure.Kind,
                        ex.Message);
                }

                await _browser.ShowSubDialog(failure.IsReportable
                    ? DialogsUtil.ErrorV2(ex, button: "OK", title: "Failed to open folder")!
                    : DialogsUtil.Warning(failure.Message, button: "OK")!);

                if (failure.IsReportable == false) {
                    LeaveUnreachableFolder(folder);
                }
            }
            catch (Exception ex2) {
                Log.Error(ex2, "Failed to show folder open issue.");
            }
        }

        /// <summary>
        /// Leaves only when the failed folder is still the current one, either the same instance or
        /// the same full name on the same account; being at home already does nothing, and having
        /// no current folder goes home.
        /// </summary>
        private void LeaveUnreachableFolder(BrowserItemViewModel? folder) {
            var currentFolder = _browser.Content.CurrentFolder;
            if (folder == null || currentFolder == _browser.Content.HomeFolder) {
                return;
            }

            if (currentFolder == null) {
                Navigate(_browser.Content.HomeFolder!);
                return;
            }

            var pathMatches = folder.Model?.FullName != null
                && currentFolder.Model?.FullName != null
                && folder.Model.FullName == currentFolder.Model.FullName;

            if (folder == currentFolder || (pathMatches && folder.Account == currentFolder.Account)) {
                Navigate(_browser.Content.HomeFolder!);
            }
        }

        public void Refresh() {
            // The Refresh type makes Navigate pass true as OpenFolder's second argument and is
            // also handed to the history update.
            Navigate(_browser.Content.CurrentFolder!, NavigationType.Refresh);
        }

        /// <summary>
        /// Clears the busy flag and stops both the current folder and every folder still loading in
        /// Navigate.
        /// </summary>
        private void OnStopNavigation() {
            _browser.IsBusy = false;
            _browser.Content.CurrentFolder?.StopLoading();
            _currentlyLoadingFolders.ForEach(x => x.StopLoading());
        }

        private string? GetCurrentPath() {
            var currentFolder = _browser.Content.CurrentFolder;
            string? path = currentFolder?.FullName;

            // Folders without an account get leading slashes trimmed, e.g. "/x/y" becomes "x/y",
            // so splitting it yields no empty first segment.
            if (currentFolder?.Account == null) {
                path = path?.TrimStart('/');
            }

            return path;
        }

        /// <summary>
        /// Without the named root flag any '/' allows going up, so "/a" qualifies; with the flag at
        /// least two are needed, so "/a/b" qualifies but "/a" does not.
        /// </summary>
        private bool OnCanNavigateUp() {
            var currentPath = GetCurrentPath();
            if (AdjustIndexForNamedRootFolder) {
                if (currentPath == null) {
                    return false;
                }
                return currentPath.Count(x => x == '/') > 1;
            } else {
                if (currentPath == null) {
                    return false;
                }
                return currentPath.Contains('/');
            }
        }
    }
}
