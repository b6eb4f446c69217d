/*
 * Shows a parsed archive in a browser that can only be viewed, not changed. The constructor
 * switches off the window's settings updates, tree view, context menus and favorites. It then
 * makes the given root item the home folder, and OnLoaded navigates there. The toolbar offers two
 * commands. One unzips the archive file and the other opens it with an app the user picks.
 * CreateItem wraps every entry in a ZipItemViewModel bound to the same account, so each item
 * refuses changes in the same way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using DalmeLio.Apps;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DynamicMemoryFile;
using NeatView.Controls;
using NeatView.Enum;
using NeatView.Misc;
using NeatView.ViewModels;
using ZipViewer.Misc;

namespace ZipViewer.ViewModels
{
    public class ZipBrowserViewModel : BrowserViewModel
    {
        /// <summary>
        /// Root item of the archive: it is the home folder and the first place shown.
        /// </summary>
        private readonly BrowserItemViewModel root;
        private readonly Account account;
        /// <summary>
        /// App that opened the archive; its File and SourceFolder feed both toolbar commands.
        /// </summary>
        private readonly App startApp;

        public ZipBrowserViewModel(BrowserItemViewModel rootFolder, Account account, App app)
        {
            root = rootFolder;
            this.account = account;
            startApp = app;

            // Every window feature that edits, shares or remembers items is turned off here,
            // before any navigation happens.
            Window.PreventSettingsUpdate = true;
            Window.HideTreeView();
            Window.PreventBrowserContextMenu = true;
            Window.PreventItemContextMenu = true;
            Window.PreventAddingToFavorites = true;

            Navigation.AdjustIndexForNamedRootFolder = true;
            Content.HomeFolder = root;
        }

        public override SubDialogOverlay DialogOverlay => Dialog.SubDialogOverlay;

        public override bool ShowAdvancedSearch => false;

        protected override Task OnLoaded()
        {
            // The root is navigated to first, and the base load logic runs after it.
            Navigation.Navigate(root);
            return base.OnLoaded();
        }

        /// <summary>
        /// The archive file is offered in an open-with dialog; if the user confirms, the chosen app
        /// is opened inside the same dialog instance.
        /// </summary>
        private ICommand DoubleClick()
        {
            return new DelegateCommand(async void () =>
            {
                DialogsControl dialogOverlay = SubDialogOverlay.GetDialogsOverlay();
                using var openDialog = dialogOverlay.Create();
                var dialog = new OpenWithDialogViewModel(startApp.File, OpenType.Default, startApp.GetType().ToString());
                await openDialog.ShowDialog(dialog.AsTitleDialog());
                // A cancelled or declined choice ends the command, and nothing is opened.
                if (!dialog.DialogResult) return;
                var app = dialog.SelectedApp.App;
                // The chosen app gets the dialog that hosted the choice, and an InBrowserApp also
                // gets this browser, before the second dialog is shown in it.
                app.Dialog = openDialog;
                if (app is InBrowserApp a) a.Browser = this;
                await openDialog.ShowDialog(new OpenFileDialogViewModel(app, startApp.File, startApp.SourceFolder).BuildUp());
            }, null);
        }

        /// <summary>
        /// The whole archive file is passed to the unzip dialog, which is shown on this browser's
        /// overlay.
        /// </summary>
        private ICommand Unzip()
        {
            return new DelegateCommand(async void () =>
            {
                var vm = new UnzipDialogViewModel(startApp.File).BuildUp();;
                await DialogOverlay.ShowDialog(vm.AsTitleDialog(true)); 
            }, null);
        }

        protected override System.ComponentModel.ICollectionView GetBrowserToolbarButtons()
        {
            MenuItem button;
            // The first entry is kept in button so that only Unzip is drawn in blue.
            var list = new List<MenuItem>()
            {
                (button = MenuItemFactory.Create(Loc.Get(Localization.Unzip), Unzip(), FlatIcon.Get(FlatIconType.OpenDocument))),
                MenuItemFactory.Create(Loc.Get(Localization.Openedfile), DoubleClick(), FlatIcon.Get(FlatIconType.OpenLocalFileDialog))
            };
            button.ButtonColor = ButtonColor.Blue;
            return CollectionViewSource.GetDefaultView(list);
        }

        /// <summary>
        /// Each entry must be a FileEntry; any other FileEntryBase makes the cast throw.
        /// </summary>
        public override BrowserItemViewModel CreateItem(FileEntryBase it)
        {
            return new ZipItemViewModel((FileEntry) it, account);
        }
    }
}
