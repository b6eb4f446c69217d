/*
 * A browser view model for cloud storage that, on construction, builds a home folder entry and
 * binds one handler and one optional enable check to each command slot, among them two properties
 * that open split views and one for new tabs. Search methods offer a dialog over the home folder's
 * account entries when no account is current; otherwise they work on the current folder. Opening
 * files goes through OpenAppAsync, which picks an app by file extension, then through
 * OpenAppForItems, which checks the licence tier before showing an open-file dialog.
 * LicensingService must be assigned before either licensing path runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.Apps;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.FileSystem;
using DalmeLio.Browser.Item;
using DalmeLio.Core.InProcess;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Dialogs.ViewModels.License;
using DalmeLio.Dialogs.ViewModels.Editor;
using DalmeLio.Files;
using DalmeLio.Models.License;
using DalmeLio.Requests.Requests;
using DalmeLio.Transfers;
using DalmeLio.Transfers.Entity;
using DalmeLio.Transfers.Services;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System;

namespace DalmeLio.ViewModels.Browser
{
    public partial class CloudBrowserViewModel : BrowserViewModel
    {
        /// <summary>
        /// Optional folder passed at construction; null when the caller gave none.
        /// </summary>
        readonly BrowserItemViewModel initialFolder;
        /// <summary>
        /// Optional file passed at construction; null by default, like initialFolder.
        /// </summary>
        readonly BrowserItemViewModel initialFile;

        CloudBrowserViewModel ownerBrowser;

        /// <summary>
        /// Static, so both string-table lookups run once when the type is first initialized and
        /// every instance shares the array.
        /// </summary>
        static readonly string[] excludedExtensions = { StringTable.Lookup(-1905616999), StringTable.Lookup(-1905616989) };

        DelegateCommand<BrowserItemViewModel> navigateCommand;
        DelegateCommand<BrowserItemViewModel> openCommand;
        DelegateCommand refreshCommand;
        DelegateCommand<BrowserItemViewModel> renameCommand;
        DelegateCommand<List<BrowserItemViewModel>> deleteItemsCommand;
        DelegateCommand<BrowserItemViewModel> copyCommand;
        DelegateCommand<BrowserItemViewModel> moveCommand;
        DelegateCommand<BrowserItemViewModel> downloadCommand;
        DelegateCommand<BrowserItemViewModel> uploadCommand;
        DelegateCommand<List<BrowserItemViewModel>> shareItemsCommand;
        DelegateCommand<BrowserItemViewModel> propertiesCommand;
        DelegateCommand goUpCommand;
        DelegateCommand<BrowserItemViewModel> newFileCommand;
        DelegateCommand<string> searchCommand;
        DelegateCommand<BrowserItemViewModel> bookmarkCommand;
        DelegateCommand goHomeCommand;
        DelegateCommand<BrowserItemViewModel> sortCommand;
        DelegateCommand<BrowserItemViewModel> cutCommand;
        DelegateCommand<BrowserItemViewModel> pasteCommand;
        DelegateCommand<BrowserItemViewModel> selectAllCommand;
        DelegateCommand<BrowserItemViewModel> viewCommand;
        DelegateCommand<BrowserItemViewModel> openWithCommand;
        DelegateCommand<BrowserItemViewModel> copyLinkCommand;
        DelegateCommand<BrowserItemViewModel> emptyTrashCommand;
        DelegateCommand<BrowserItemViewModel> restoreCommand;
        /// <summary>
        /// Typed as ICommand rather than DelegateCommand, though the constructor stores a
        /// DelegateCommand in it.
        /// </summary>
        ICommand fallbackCommand;
        DelegateCommand backCommand;
        DelegateCommand forwardCommand;
        DelegateCommand<BrowserItemViewModel> contextCommand;

        public CloudBrowserViewModel(BrowserItemViewModel folderToOpen = null, BrowserItemViewModel fileToOpen = null)
        {
            initialFolder = folderToOpen;
            initialFile = fileToOpen;

            // The home folder is built before any command is wired, so Content.HomeFolder is set
            // by the time search or the enable checks read it.
            Content.HomeFolder = new HomeFolderItemViewModel(this, false).BuildUp();

            // Each setter stores a command pairing an execute handler with an enable check, or
            // with null where the second argument is null.
            SetOpenCommand(new DelegateCommand<BrowserItemViewModel>(RenameItemAsync, CanCopySelection));
            CreateDirectoryCommand = new DelegateCommand(RefreshContentAsync, CanCreateFolderHere);
            SetNavigateCommand(new DelegateCommand<BrowserItemViewModel>(CreateItemAsync, null));
            SetPropertiesCommand(new DelegateCommand<BrowserItemViewModel>(DeleteItemAsync, CanRenameItem));
            SetGoUpCommand(new DelegateCommand(SaveSelectionAsync, CanEditMultipleSelection));
            SetNewFileCommand(new DelegateCommand<BrowserItemViewModel>(CopyItemsToClipboard, CanOperateOnItems));
            SetSearchCommand(new DelegateCommand<string>(NavigateToPathAsync, ValidateName));
            SetBookmarkCommand(new DelegateCommand<BrowserItemViewModel>(CutItems, CanDeleteSelection));
            SetGoHomeCommand(new DelegateCommand(ReloadSelectionAsync, CanPasteHere));
            SetDeleteItemsCommand(new DelegateCommand<List<BrowserItemViewModel>>(PasteItemsAsync, CanPasteClipboardItems));
            SetSortCommand(new DelegateCommand<BrowserItemViewModel>(ConvertItemAsync, CanShareItem));
            SetCutCommand(new DelegateCommand<BrowserItemViewModel>(PublishItemAsync, CanShareAllItems));
            SetPasteCommand(new DelegateCommand<BrowserItemViewModel>(RemoveItemFromFavorites, null));
            SetSelectAllCommand(new DelegateCommand<BrowserItemViewModel>(ExtractItemAsync, null));
            SetViewCommand(new DelegateCommand<BrowserItemViewModel>(AddItemToFavorites, null));
            SetOpenWithCommand(new DelegateCommand<BrowserItemViewModel>(DownloadItemAsync, CanLinkItems));
            SetCopyLinkCommand(new DelegateCommand<BrowserItemViewModel>(UploadItemAsync, CanSendItems));
            SetEmptyTrashCommand(new DelegateCommand<BrowserItemViewModel>(ExportItemAsync, CanExportItems));
            SetRestoreCommand(new DelegateCommand<BrowserItemViewModel>(ShareItemAsync, null));
            SetBackCommand(new DelegateCommand(SyncSelectionAsync, CanUploadToCurrentFolder));
            ToggleSplitViewCommand = new DelegateCommand(ReloadAsync, null);
            ShowInSplitViewCommand = new DelegateCommand<BrowserItemViewModel>(ShowSplitViewAsync, null);
            SetFallbackCommand(new DelegateCommand(UploadAsync, CanUploadToCurrentFolder));
            SetForwardCommand(new DelegateCommand(RefreshAsync, CanUploadToCurrentFolder));
            OpenInNewTabCommand = new DelegateCommand<BrowserItemViewModel>(OpenFolderInNewTab, null);
            SetContextCommand(new DelegateCommand<BrowserItemViewModel>(LockItemAsync, null));
            SetRefreshCommand(new DelegateCommand(RefreshViewAsync, null));
            SetRenameCommand(new DelegateCommand<BrowserItemViewModel>(ProcessItemAsync, CanRemoveItems));
            // CanOpenItems gates this command and the next one; CanCutItems likewise gates the two
            // after that.
            SetCopyCommand(new DelegateCommand<BrowserItemViewModel>(ProcessItemSecondaryAsync, CanOpenItems));
            SetMoveCommand(new DelegateCommand<BrowserItemViewModel>(HandleItemAsync, CanOpenItems));
            SetDownloadCommand(new DelegateCommand<BrowserItemViewModel>(HandleItemSecondaryAsync, CanCutItems));
            SetUploadCommand(new DelegateCommand<BrowserItemViewModel>(ActivateItemAsync, CanCutItems));
            SetShareItemsCommand(new DelegateCommand<List<BrowserItemViewModel>>(DeleteItemsAsync, CanMergeClipboardItems));
        }

        /// <summary>
        /// Each command field has a get/set pair; only the open and properties pairs are internal,
        /// so other types in the assembly can read or replace just those two.
        /// </summary>
        DelegateCommand<BrowserItemViewModel> GetNavigateCommand() => navigateCommand;
        void SetNavigateCommand(DelegateCommand<BrowserItemViewModel> command) => navigateCommand = command;

        internal DelegateCommand<BrowserItemViewModel> GetOpenCommand() => openCommand;
        internal void SetOpenCommand(DelegateCommand<BrowserItemViewModel> command) => openCommand = command;

        DelegateCommand GetRefreshCommand() => refreshCommand;
        void SetRefreshCommand(DelegateCommand command) => refreshCommand = command;

        DelegateCommand<BrowserItemViewModel> GetRenameCommand() => renameCommand;
        void SetRenameCommand(DelegateCommand<BrowserItemViewModel> command) => renameCommand = command;

        DelegateCommand<List<BrowserItemViewModel>> GetDeleteItemsCommand() => deleteItemsCommand;
        void SetDeleteItemsCommand(DelegateCommand<List<BrowserItemViewModel>> command) => deleteItemsCommand = command;

        DelegateCommand<BrowserItemViewModel> GetCopyCommand() => copyCommand;
        void SetCopyCommand(DelegateCommand<BrowserItemViewModel> command) => copyCommand = command;

        DelegateCommand<BrowserItemViewModel> GetMoveCommand() => moveCommand;
        void SetMoveCommand(DelegateCommand<BrowserItemViewModel> command) => moveCommand = command;

        DelegateCommand<BrowserItemViewModel> GetDownloadCommand() => downloadCommand;
        void SetDownloadCommand(DelegateCommand<BrowserItemViewModel> command) => downloadCommand = command;

        DelegateCommand<BrowserItemViewModel> GetUploadCommand() => uploadCommand;
        void SetUploadCommand(DelegateCommand<BrowserItemViewModel> command) => uploadCommand = command;

        DelegateCommand<List<BrowserItemViewModel>> GetShareItemsCommand() => shareItemsCommand;
        void SetShareItemsCommand(DelegateCommand<List<BrowserItemViewModel>> command) => shareItemsCommand = command;

        internal DelegateCommand<BrowserItemViewModel> GetPropertiesCommand() => propertiesCommand;
        internal void SetPropertiesCommand(DelegateCommand<BrowserItemViewModel> command) => propertiesCommand = command;

        DelegateCommand GetGoUpCommand() => goUpCommand;
        void SetGoUpCommand(DelegateCommand command) => goUpCommand = command;

        DelegateCommand<BrowserItemViewModel> GetNewFileCommand() => newFileCommand;
        void SetNewFileCommand(DelegateCommand<BrowserItemViewModel> command) => newFileCommand = command;

        DelegateCommand<string> GetSearchCommand() => searchCommand;
        void SetSearchCommand(DelegateCommand<string> command) => searchCommand = command;

        DelegateCommand<BrowserItemViewModel> GetBookmarkCommand() => bookmarkCommand;
        void SetBookmarkCommand(DelegateCommand<BrowserItemViewModel> command) => bookmarkCommand = command;

        DelegateCommand GetGoHomeCommand() => goHomeCommand;
        void SetGoHomeCommand(DelegateCommand command) => goHomeCommand = command;

        DelegateCommand<BrowserItemViewModel> GetSortCommand() => sortCommand;
        void SetSortCommand(DelegateCommand<BrowserItemViewModel> command) => sortCommand = command;

        DelegateCommand<BrowserItemViewModel> GetCutCommand() => cutCommand;
        void SetCutCommand(DelegateCommand<BrowserItemViewModel> command) => cutCommand = command;

        DelegateCommand<BrowserItemViewModel> GetPasteCommand() => pasteCommand;
        void SetPasteCommand(DelegateCommand<BrowserItemViewModel> command) => pasteCommand = command;

        DelegateCommand<BrowserItemViewModel> GetSelectAllCommand() => selectAllCommand;
        void SetSelectAllCommand(DelegateCommand<BrowserItemViewModel> command) => selectAllCommand = command;

        DelegateCommand<BrowserItemViewModel> GetViewCommand() => viewCommand;
        void SetViewCommand(DelegateCommand<BrowserItemViewModel> command) => viewCommand = command;

        DelegateCommand<BrowserItemViewModel> GetOpenWithCommand() => openWithCommand;
        void SetOpenWithCommand(DelegateCommand<BrowserItemViewModel> command) => openWithCommand = command;

        DelegateCommand<BrowserItemViewModel> GetCopyLinkCommand() => copyLinkCommand;
        void SetCopyLinkCommand(DelegateCommand<BrowserItemViewModel> command) => copyLinkCommand = command;

        DelegateCommand<BrowserItemViewModel> GetEmptyTrashCommand() => emptyTrashCommand;
        void SetEmptyTrashCommand(DelegateCommand<BrowserItemViewModel> command) => emptyTrashCommand = command;

        DelegateCommand<BrowserItemViewModel> GetRestoreCommand() => restoreCommand;
        void SetRestoreCommand(DelegateCommand<BrowserItemViewModel> command) => restoreCommand = command;

        ICommand GetFallbackCommand() => fallbackCommand;
        void SetFallbackCommand(ICommand command) => fallbackCommand = command;

        DelegateCommand GetBackCommand() => backCommand;
        void SetBackCommand(DelegateCommand command) => backCommand = command;

        DelegateCommand GetForwardCommand() => forwardCommand;
        void SetForwardCommand(DelegateCommand command) => forwardCommand = command;

        public DelegateCommand ToggleSplitViewCommand { get; set; }
        public DelegateCommand<BrowserItemViewModel> ShowInSplitViewCommand { get; set; }
        public DelegateCommand<BrowserItemViewModel> OpenInNewTabCommand { get; set; }

        DelegateCommand<BrowserItemViewModel> GetContextCommand() => contextCommand;
        void SetContextCommand(DelegateCommand<BrowserItemViewModel> command) => contextCommand = command;

        /// <summary>
        /// The same overlay that the search and app-opening methods use to show their dialogs.
        /// </summary>
        public override SubDialogOverlay DialogOverlay => Dialog.SubDialogOverlay;
        /// <summary>
        /// These services are settable properties that the constructor leaves unset, so they must
        /// be assigned from outside before use.
        /// </summary>
        public ITransferService TransferService { get; set; }
        public IFavoritesService FavoritesService { get; set; }
        public ILicensingService LicensingService { get; set; }

        /// <summary>
        /// Wraps LicensedMenuItemFactory and passes LicensingService, so the licence check for
        /// paidFeature is made against this browser's service.
        /// </summary>
        MenuItem CreateMenuItem(string text, ICommand command, object image, LicenseFeature paidFeature, object commandParameter)
        {
            return LicensedMenuItemFactory.CreateLicensedMenuItem(text, command, image, paidFeature, LicensingService, commandParameter);
        }

        /// <summary>
        /// Picks the first app whose IsForFileType accepts the item's extension, or returns null
        /// when none does.
        /// </summary>
        async Task<AppBase> OpenAppAsync(BrowserItemViewModel browserItem)
        {
            string extension = browserItem.Name.GetFileExtension();

            // List order decides which app wins, because FirstOrDefault returns the earliest
            // match.
            List<AppBase> apps = new List<AppBase> { };

            // ImageEditor apps are looked up by the item's local full path, so only items whose
            // sync status is not CloudOnly get them. For a downloaded "photo.png", those editors
            // come before any extension app that also accepts the extension.
            if (browserItem.SyncStatus != BrowserItemViewModel.SyncedStatus.CloudOnly)
            {
                apps.AddRange((await SetupActions.GetAppsOfTypeForFilePath<ImageEditor>(browserItem.Model.FullPath)).ToList());
            }

            // Extension apps come after the ImageEditor apps, so a cloud-only item is matched
            // against these alone.
            apps.AddRange(Globals.I.ExtensionApps);

            return apps.FirstOrDefault(s => s.IsForFileType(extension));
        }

        public override void OnSearch(string searchQuery)
        {
            // An account-less current folder means the home level, so the search dialog lets the
            // user choose among accounts.
            if (Content.CurrentFolder.Account == null)
            {
                // .Result blocks until the home folder's content is loaded, and entries without an
                // account are filtered out of the choices.
                SearchDialogViewModel searchDialogViewModel = new SearchDialogViewModel(Content.HomeFolder.GetContent(false).Result.ToList().Where(r => r.Account != null).ToList());
                // The query is searched by name in the accounts the user picks.
                searchDialogViewModel.OnStartSearch = (accounts) => ShowSearchResults(new DalmeLio.Core.Search.SearchCriteria { NameContains = searchQuery }, accounts);
                // Shown as a title dialog on the browser's sub-dialog overlay.
                Dialog.SubDialogOverlay.ShowDialog(searchDialogViewModel.AsTitleDialog(true));
            }
            else
            {
                // Inside an account, the search runs through the base browser's own search.
                base.OnSearch(searchQuery);
            }
        }

        public override void OnAdvancedSearch()
        {
            // The null-conditional also counts a missing current folder as the home level.
            bool isHomeFolder = Content.CurrentFolder?.Account == null;

            // At home the dialog gets every account entry; inside an account it gets just the
            // current folder, as a one-item list.
            var items = isHomeFolder
                ? Content.HomeFolder.GetContent(false).Result.ToList().Where(r => r.Account != null).ToList()
                : new List<BrowserItemViewModel> { Content.CurrentFolder };

            // A folder name is passed only when the search is scoped to a folder.
            var folderName = isHomeFolder ? null : Content.CurrentFolder.Name;

            // If AnyItems is false for the list, for example at home with no account entries, no
            // dialog is shown.
            if (!items.AnyItems()) return;

            var advancedSearchDialogViewModel = new AdvancedSearchDialogViewModel(items, isHomeFolder, folderName, Search.SearchQuery);
            // ShowSearchResults is the same handler the simple search calls with its criteria and
            // chosen accounts.
            advancedSearchDialogViewModel.OnStartSearch = ShowSearchResults;

            Dialog.SubDialogOverlay.ShowDialog(advancedSearchDialogViewModel.BuildUp());
        }

        internal void OpenAppForItem(AppBase app, BrowserItemViewModel browserItem)
        {
            // Wraps a single item in a one-item list so both paths share the tier check and dialog
            // code.
            OpenAppForItems(app, new List<BrowserItemViewModel> { browserItem });
        }

        void OpenAppForItems(AppBase app, List<BrowserItemViewModel> browserItems)
        {
            // The tier check comes first; an app above the user's tier gets an explanatory dialog,
            // and none of the properties below are set.
            if (!LicensingService.MeetsTier(app.MinTier))
            {
                Dialog.SubDialogOverlay.ShowDialog(new AppNotAvailableDialogViewModel(app.DisplayName, app.GetImage(), app.MinTier).BuildUp().AsTitleDialog(false));
                return;
            }

            // The app is given the root dialog of the running WPF application, not this browser's
            // overlay.
            app.Dialog = GuiUtils.GetRootDialog(System.Windows.Application.Current);

            SubDialogOverlay overlay = Dialog.SubDialogOverlay;

            // Only InBrowserApp instances get a reference back to this browser.
            if (app is InBrowserApp inblapp) inblapp.Browser = this;

            // Browser, Dialog and Origin are all set before the app is passed to
            // OpenFileDialogViewModel, so the dialog receives an app that is already set up.
            app.Origin = this;

            // The dialog gets the app, the items and the current folder's model.
            overlay.ShowDialog(new OpenFileDialogViewModel(app, browserItems, Content.CurrentFolder.Model).BuildUp());
        }
    }
}
