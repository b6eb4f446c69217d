/*
 * Provides the recent-files entry of the browser tree and the dialog it opens. The tree item
 * creates the dialog and offers a toolbar action that unpins the item after the user confirms. The
 * dialog reads its list view from ViewModelService once loading finishes and filters it by
 * file-name text and file category. It opens, removes or clears entries through the recent-files
 * service. To open a file it uses the stored or associated app, or asks the user through an
 * open-with dialog when neither exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DalmeLio.Apps;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Settings;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Requests.Services;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using Autofac;
using RecentFiles;
using System.ComponentModel;

namespace DalmeLio.Dialogs.ViewModels.RecentFiles {
    public class RecentFilesBrowserItemViewModel : BrowserDialogItemViewModel {
        private readonly BrowserViewModel m_BrowserViewModel;
        private RecentFilesDialogViewModel m_Dialog;
        private ISettingsService m_SettingsService;
        private IEnumerable<MenuItem> treeViewToolbar;

        /// <summary>
        /// The title comes from the localized RecentFiles string.
        /// </summary>
        public RecentFilesBrowserItemViewModel(BrowserViewModel browser) : base(Loc.Get("RecentFiles"))
        {
            m_BrowserViewModel = browser;
        }

        public BrowserViewModel Browser => m_BrowserViewModel;
        /// <summary>
        /// Must be set before the hide action runs, because that action reads settings through it.
        /// </summary>
        public ISettingsService SettingsService { get => m_SettingsService; set => m_SettingsService = value; }

        /// <summary>
        /// Built on first read and reused afterwards.
        /// </summary>
        public override IEnumerable<MenuItem> TreeViewToolbar => treeViewToolbar ??= new[] {
                    
                    MenuItemFactory.Create("HideFromTree", new DelegateCommand(async () =>
                    {
                        var dialog = new TextMessageDialogViewModel(Loc.Get("PinningFromBookmarksWarningMessage", Name), MessageBoxButton.YesNo, MessageBoxImage.Question);
                        await Browser.DialogOverlay.ShowDialog(dialog);

                        // Only a Yes answer unpins the item; any other result leaves settings
                        // unchanged.
                        if(dialog.Result == MessageBoxResult.Yes)
                            SettingsService.GetSettings<SettingsBrowser>().IsRecentFilesItemPinned = false;
                    }), FlatIcon.Get("FlatS_ArrowCollapse")?.Resize(16, 16))
                };

        /// <summary>
        /// Keeps the created dialog in m_Dialog and also returns it.
        /// </summary>
        public override DialogViewModel CreateDialog() => m_Dialog = new RecentFilesDialogViewModel(this).BuildUp();
        protected override object GetFolderIcon() => FlatIcon.Get("FlatS_Clock");
    }

    internal sealed class RecentFilesDialogViewModel : DialogViewModel<RecentFilesDialog> {
        private readonly RecentFilesBrowserItemViewModel m_Input;
        private string m_FilterText;
        private FileCategory m_CurrentCategory;
        private IRecentFilesRequestsService m_RecentFilesService;
        private ITriggerService m_TriggerService;
        private RecentFilesViewModelService m_ServiceViewModel;

        public RecentFilesDialogViewModel(RecentFilesBrowserItemViewModel input)
        {
            m_Input = input;
        }

        public IRecentFilesRequestsService RecentFilesService {
            get => m_RecentFilesService;
            set => m_RecentFilesService = value;
        }
        public ITriggerService TriggerService {
            get => m_TriggerService;
            set => m_TriggerService = value;
        }
        public RecentFilesViewModelService ViewModelService {
            get => m_ServiceViewModel;
            set => m_ServiceViewModel = value;
        }
        /// <summary>
        /// Null until ViewModelService is set; its value can change during loading, which OnLoaded
        /// reports.
        /// </summary>
        public ICollectionView ItemsView => ViewModelService?.View;

        /// <summary>
        /// The filter is handed over only after Load completes, and the ItemsView change is raised
        /// last so that bindings read the view as it exists after loading.
        /// </summary>
        protected override async Task OnLoaded() {
            await ViewModelService.Load();
            ViewModelService.SetFilter(Filter);
            RaisePropertyChanged(() => ItemsView);
        }

        private ICommand CreateRemoveCommand() {
            return new DelegateCommand<RecentFilesItemViewModel>(RemoveItem);
        }

        /// <summary>
        /// Each read creates a new command instance, and the same holds for the other commands and
        /// the menu list below.
        /// </summary>
        public ICommand OpenCommand =>
            new DelegateCommand<RecentFilesItemViewModel>(OpenFile);

        public ICommand OpenWithCommand =>
            new DelegateCommand<RecentFilesItemViewModel>(Open);

        public ICommand RemoveAllCommand => new DelegateCommand(RemoveAll);
        
        /// <summary>
        /// Rebuilt on every read, and the Remove entry gets a fresh command from
        /// CreateRemoveCommand.
        /// </summary>
        public List<MenuItem> MoreActionsItemsSource => new List<MenuItem>() {
            MenuItemFactory.Create(Loc.Get("Open"), OpenCommand),
            MenuItemFactory.Create(Loc.Get("OpenWith"), OpenWithCommand),
            MenuItemFactory.Create(Loc.Get("Remove"), CreateRemoveCommand(), FlatIcon.Get("FlatS_Xmark")),
        };

        public string FilterText {
            get => m_FilterText;
            set {
                // An unchanged value skips refreshing the view.
                if(value == m_FilterText)
                    return;

                m_FilterText = value;
                // Refreshing the view reruns Filter on every element of the flat list, headers
                // included.
                GuiUtils.Invoke(ApplyFilter, true);
                RaisePropertyChanged();
            }
        }

        public FileCategory FileCategory {
            get => m_CurrentCategory;
            set {
                if(value == m_CurrentCategory)
                    return;

                m_CurrentCategory = value;
                GuiUtils.Invoke(ApplyFilter, true);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// With no text and the All category, everything passes, headers included, so the groups
        /// show. Once any criterion is active, headers and other non-item objects are hidden, and
        /// only files matching both criteria remain. Example: text "rep" with category All keeps
        /// "Report.pdf" but drops "notes.txt" and every header.
        /// </summary>
        private bool Filter(object data) {
            if(string.IsNullOrEmpty(FilterText) && FileCategory == FileCategory.All)
                return true;
            
            if(data is GroupHeader)
                return false;

            if(data is not RecentFilesItemViewModel rvm)
                return false;

            var result = true;
            if(!string.IsNullOrEmpty(FilterText))
                result = rvm.File.Name.ContainsCaseInsensitive(FilterText);

            if(FileCategory != FileCategory.All)
                result = result && FileCategoryHelper.MatchesCategory(rvm.File.Extension, FileCategory);

            return result;
        }

        private void RemoveItem(RecentFilesItemViewModel svm) {
            if(svm == null)
                return;

            // The entry is removed by its Id through the service, and this method does not touch
            // the displayed list itself.
            RecentFilesService.Remove(svm.Id);
        }

        private async void RemoveAll() {
            var dlg = new TextMessageDialogViewModel(Loc.Get("RecentFilesConfirmRemoval"), MessageBoxButton.YesNo, MessageBoxImage.Question);
            await Dialog.subDialogOverlay.ShowDialog(dlg);

            // Only Yes clears all entries, and the confirmation appears in the dialog's own
            // sub-overlay.
            if(dlg.Result == MessageBoxResult.Yes)
                await RecentFilesService.RemoveAll();
        }

        private void OpenFile(RecentFilesItemViewModel svm) {
            // The app stored with the entry is preferred, with the file's associated app as the
            // fallback; if neither exists, the user chooses through Open.
            var app = AppsManager.Instance.GetApp(svm.App) ?? AppsManager.Instance.GetAssociatedApp(svm.File);

            if(app == null)
                Open(svm);
            else
                OpenFile(app, svm);
        }

        private async void Open(RecentFilesItemViewModel svm) {
            var dlg = new OpenWithDialogViewModel(svm.File, OpenType.File);
            await Dialog.subDialogOverlay.ShowDialog(dlg.AsTitleDialog());

            // Opens only if the open-with dialog reports success, using the app the user selected
            // there.
            if(dlg.DialogResult)
                OpenFile(dlg.SelectedApp.App, svm);
        }

        private async Task OpenFile(AppBase app, RecentFilesItemViewModel svm) {
            // Sets up the app's context before the open dialog is built: the root dialog, the
            // origin browser and, for in-browser apps, the browser itself.
            app.Dialog = GuiUtils.GetRootDialog(Application.Current);
            app.CalledFromRecentFiles = true;
            app.Origin = m_Input.Browser;
            var dialog = m_Input.Browser.DialogOverlay;

            if(app is InBrowserApp iba)
                iba.Browser = m_Input.Browser;

            // The file's download URL is cleared before the open dialog is created for it.
            svm.File.DownloadUrl = null;
            
            var od = new OpenFileDialogViewModel(app, svm.File, svm.ParentFolder).BuildUp();
            // Flagged before showing, so this open from the list is kept out of recent files.
            od.PreventAddingToRecentFiles = true;
            await dialog.ShowDialog(od);
        }

        /// <summary>
        /// Reruns the current Filter over the view.
        /// </summary>
        private void ApplyFilter() {
            ItemsView.Refresh();
        }
    }
}
