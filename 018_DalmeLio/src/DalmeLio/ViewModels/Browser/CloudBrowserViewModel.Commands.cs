/*
 * Context-menu and toolbar commands for the cloud browser. Most handlers take an optional item and
 * fall back to the current selection. Dialog-based commands show their dialog on the sub-dialog
 * overlay and call FocusV1 once it closes. The remaining work goes to TransferService or
 * TriggerService. Before an item is opened, its name is checked for encryption; an encrypted item
 * is pasted instead and no app chooser appears.
 */
using DalmeLio.Apps;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Browser.Notifications;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Transfers.Encryption.Crypto;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalmeLio.ViewModels.Browser
{
    public partial class CloudBrowserViewModel : BrowserViewModel
    {
        #region Commands

        #region Context menu

        /// <summary>
        /// Opens OpenWith app selection dialog.
        /// </summary>
        /// <returns></returns>
        private async Task<AppBase> OpenAppAsync(BrowserItemViewModel it)
        {
            // Extensions in excludedExtensions skip the chooser. The first app named "Medioteca"
            // (culture-aware comparison) is returned, or null if none matches.
            if (excludedExtensions.Contains(it.FileExtension))
            {
                var app = AppsManager.Instance.GetAppsToOpenFile(it.Model, OpenType.FileGiven).FirstOrDefault(x => x.Nazwa.CultureEquals("Medioteca"));
                return app;
            }
            else
            {
                var vm = new OpenWithDialogViewModel(it.Model, OpenType.FileGiven, null);
                await Dialog.SubDialogOverlay.ShowDialog(vm.AsTitleDialog(true));
                this.FocusV1();
                // A cancelled dialog yields null. An accepted dialog with no selected app also
                // yields null through the null-conditional, and OpenWith then does nothing.
                if (vm.DialogResult == false)
                {
                    return null;
                }

                return vm.SelectedApp?.App;
            }
        }

        private async void OpenWith(BrowserItemViewModel it)
        {
            if (it == null)
            {
                it = Selection.Item;
            }

            // A true result means the item was encrypted and already handed to PasteItemsAsync, so
            // the app chooser is skipped.
            if (await CanOpenItemAsync(it))
            {
                return;
            }

            var app = await OpenAppAsync(it);
            if (app != null)
            {
                OpenAppForItem(app, it);
            }
        }

        #endregion

        private async void PasteSelectedItems(BrowserItemViewModel it)
        {
            await PasteItemsAsync(Selection.Resolve(it), null);
        }

        private async void PasteClipboard()
        {
            var items = CopyPasteManager.Instance.GetObjects();
            if (CollectionChecks.HasItems(items))
            {
                // The cut flag is read before Clear runs and is passed on to StartNew together
                // with the objects fetched above.
                bool isCut = CopyPasteManager.Instance.IsCutSelected;
                if (isCut)
                {
                    CopyPasteManager.Instance.Clear();
                }

                TransferService.StartNew(items.Select(x => x.Model).ToList(), Content.CurrentFolder.Model, isCut, this, false, null);
                return;
            }

            // Only when the clipboard holds no objects does paste fall through to
            // PrepareDownloadsAsync.
            await PrepareDownloadsAsync();
        }

        public async Task<bool> CanOpenItemAsync(BrowserItemViewModel item)
        {
            if (item?.Model == null)
            {
                return false;
            }

            // Encryption is judged from the item name alone; the file content is not inspected.
            bool isEncrypted = DalmelioEncryptionContainer.IsEncrypted(item.Name);
            if (isEncrypted)
            {
                await PasteItemsAsync(new List<BrowserItemViewModel>() { item }, null);
            }

            // True tells the caller the item was handled here. A null item or model gives false
            // without any paste.
            return isEncrypted;
        }

        //Create shortcut
        private async void CreateFolderShortcut(BrowserItemViewModel it)
        {
            if (it == null)
            {
                it = Selection.Item;
            }

            var dialog = new CreateFolderShortcutDialogViewModel(it).BuildUp(false);
            await Dialog.SubDialogOverlay.ShowDialog(new TitledDialogViewModel(dialog, false));
            this.FocusV1();
        }

        #region Public methods

        private async void Share(BrowserItemViewModel it)
        {
            if (it == null)
            {
                it = Selection.Item;
            }

            // This second check covers the case where neither an argument nor a selected item is
            // available.
            if (it == null)
            {
                return;
            }

            // Accounts whose API reports no share-by-link support get the quick-share dialog with
            // the raw model instead of the full share dialog.
            if (ApiProvider.GetApi(it.Account).ShareByLinkSupport == false)
            {
                var quickShare = new QuickShareDialogViewModel(new List<FileEntryBase>() { it.Model }).BuildUp(false);
                await Dialog.SubDialogOverlay.ShowDialog(quickShare.AsTitleDialog(true));
                this.FocusV1();
                return;
            }

            var dialog = new ShareDialogViewModel(it).BuildUp(false);
            await Dialog.SubDialogOverlay.ShowDialog(dialog.AsTitleDialog(true));
            // The email dialog opens only after the share dialog has closed and asked for it.
            // Focus is restored once, after both dialogs.
            if (dialog.EmailRequested)
            {
                await Dialog.SubDialogOverlay.ShowDialog(dialog.CreateEmailDialog().AsTitleDialog(false));
            }

            this.FocusV1();
        }

        //Add to backup
        private async void CreateBackup(BrowserItemViewModel it)
        {
            // An explicit item replaces the whole selection. Without one, every selected item is
            // used.
            var items = Selection.Items.ToList();
            if (it != null)
            {
                items = new List<BrowserItemViewModel>() { it };
            }

            // The backup is not built here. A trigger is pushed carrying the items, this browser
            // and the current folder.
            TriggerService.Push(new CreateBackupFromBrowser(items, this, Content.CurrentFolder));
        }

        private async void CreateScheduledTransfer(BrowserItemViewModel it)
        {
            var items = Selection.Items.ToList();
            if (it != null)
            {
                items = new List<BrowserItemViewModel>() { it };
            }

            TriggerService.Push(new CreateScheduledTransferFromBrowser(items, this, Content.CurrentFolder));
        }

        #endregion

        private async void UploadFromUrl()
        {
            var vm = new UploadFromUrlViewModel(Content.CurrentFolder, this).BuildUp(false);
            await Dialog.SubDialogOverlay.ShowDialog(new TitledDialogViewModel(vm, true));
            this.FocusV1();
            // A null Url or a cancelled dialog ends the command before any file entry is created.
            if (vm.Url == null || vm.DialogResult == false)
            {
                return;
            }

            // The entry comes from the web-file account's API rather than the current folder's
            // account. FullName is the looked-up prefix followed by the chosen name.
            var f = ApiProvider.GetApi(AccountsProvider.Instance.WebFileAccount).CreateFileEntry();
            f.Name = vm.File.Name;
            f.FullName = StringTable.Lookup(-1905528287) + f.Name;
            f.DownloadUrl = vm.Url;
            f.Size = -1;
            // The single entry is started with the same flag position PasteClipboard uses for cut
            // set to false, targeting the current folder.
            TransferService.StartNew(new List<FileEntryBase>() { f }, Content.CurrentFolder.Model, false, this, false, null);
        }

        #endregion
    }
}
