/*
 * Adds browser commands that collect a list of items from the current selection, a single clicked
 * sender, or the objects held by CopyPasteManager. Each command builds a dialog view model through
 * ContainerExtensions.BuildUp and awaits it on the sub-dialog overlay. Most commands then call
 * FocusV1 once the dialog closes. The encryption commands both go through PasteItemsAsync, and
 * EncryptItems first needs CreateFileEntryAsync to return a non-null entry. ToggleSplitView flips
 * IsSplitViewActive and then either opens the split view or collapses its grid columns and closes
 * the owner browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Dialogs.ViewModels;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.ViewModels.Browser
{
    public partial class CloudBrowserViewModel
    {
        #region ModHelpers
        /// <summary>
        /// Opens the decryption dialog for the items and passes the file entry through; the pattern
        /// check returns early for a null list as well as an empty one.
        /// </summary>
        private async Task TransferItemsAsync(List<BrowserItemViewModel> items, FileEntryBase file)
        {
            if (items is not { Count: > 0 })
            {
                return;
            }

            var dialogVm = ContainerExtensions.BuildUp(new DecryptionDialogVm(items, this, file));
            await Dialog.SubDialogOverlay.ShowDialog(new TitledDialogViewModel(dialogVm));

            this.FocusV1();
        }

        /// <summary>
        /// A non-null sender replaces the copied selection, so clicking one item compresses only
        /// that item even when others are selected.
        /// </summary>
        public async void ShowCompressionDialog(BrowserItemViewModel sender)
        {
            var items = Selection.Items.ToList();
            if (sender != null)
            {
                items = new List<BrowserItemViewModel> { sender };
            }

            var dialogVm = ContainerExtensions.BuildUp(new CompressionDialogVm(items, this));
            await Dialog.SubDialogOverlay.ShowDialog(new TitledDialogViewModel(dialogVm));

            this.FocusV1();
        }

        /// <summary>
        /// Only the selection is used and sender is ignored; with zero or one selected item it
        /// returns without opening a dialog.
        /// </summary>
        public async void BatchRenameItems(BrowserItemViewModel sender)
        {
            var items = Selection.Items.ToList();
            if (items.Count <= 1)
            {
                return;
            }

            var dialogVm = ContainerExtensions.BuildUp(new BatchRenameDialogViewModel(items, this));
            await Dialog.SubDialogOverlay.ShowDialog(new TitledDialogViewModel(dialogVm));

            this.FocusV1();
        }

        /// <summary>
        /// Stops when there are no items or when no file entry is created, so this path only opens
        /// the encryption dialog with a non-null file entry.
        /// </summary>
        public async void EncryptItems(BrowserItemViewModel sender)
        {
            var items = Selection.Resolve(sender);
            if (items is not { Count: > 0 })
            {
                return;
            }

            var file = await CreateFileEntryAsync();
            if (file == null)
            {
                return;
            }

            await PasteItemsAsync(items, file);
        }

        /// <summary>
        /// Returns at once when the clipboard holds no image.
        /// </summary>
        public async Task PasteClipboardImage()
        {
            var image = ClipboardImageHelper.GetImage();
            if (image == null)
            {
                return;
            }

            var dialogVm = ContainerExtensions.BuildUp(new PasteImageDialogViewModel(image));
            await Dialog.SubDialogOverlay.ShowDialog(new TitledDialogViewModel(dialogVm));

            this.FocusV1();

            // The transfer starts only if the dialog reports success and set a result path; that
            // single path becomes transfer objects aimed at the current folder's model.
            if (dialogVm.DialogResult && dialogVm.ResultFilePath != null)
            {
                var objects = Utils.ConvertItemsFromFilePaths(new[] { dialogVm.ResultFilePath });
                TransferService.StartNew(objects, Content.CurrentFolder.Model, false, this);
            }
        }

        /// <summary>
        /// Opens the compression dialog for the objects held by CopyPasteManager rather than for
        /// the selection.
        /// </summary>
        public async void PasteOrCutObjectsSeparately()
        {
            var currentObjects = CopyPasteManager.Instance.GetObjects();
            if (currentObjects is not { Count: > 0 })
            {
                return;
            }

            // The objects were read before Clear runs, and the dialog is given that earlier
            // reference.
            if (CopyPasteManager.Instance.IsCutSelected)
            {
                CopyPasteManager.Instance.Clear();
            }

            // Releases any mouse capture before the overlay appears.
            Mouse.Capture(null);
            var dialogVm = ContainerExtensions.BuildUp(new CompressionDialogVm(currentObjects, this));
            await Dialog.SubDialogOverlay.ShowDialog(new TitledDialogViewModel(dialogVm));
        }

        public async void EncryptCopiedObjects()
        {
            var currentObjects = CopyPasteManager.Instance.GetObjects();
            if (currentObjects is not { Count: > 0 })
            {
                return;
            }

            if (CopyPasteManager.Instance.IsCutSelected)
            {
                CopyPasteManager.Instance.Clear();
            }

            Mouse.Capture(null);
            var dialogVm = ContainerExtensions.BuildUp(new EncryptionDialogVm(currentObjects, this, null));
            await Dialog.SubDialogOverlay.ShowDialog(new TitledDialogViewModel(dialogVm));
        }

        /// <summary>
        /// A sender takes priority over the selection, and an empty selection returns early; the
        /// dialog is wrapped with AsTitleDialog(false) instead of TitledDialogViewModel.
        /// </summary>
        public async void ShareObject(BrowserItemViewModel sender)
        {
            var filesToShare = sender != null
                ? new List<BrowserItemViewModel>() { sender }
                : Selection.Items.ToList();

            if (filesToShare.Count == 0)
            {
                return;
            }

            var dialogVm = ContainerExtensions.BuildUp(new ShareViaEmailDialogViewModel(filesToShare));
            await Dialog.SubDialogOverlay.ShowDialog(dialogVm.AsTitleDialog(false));

            this.FocusV1();
        }

        public async void ToggleSplitView()
        {
            // The flag is flipped first, so the branch below acts on the new state.
            IsSplitViewActive = !IsSplitViewActive;
            if (IsSplitViewActive)
            {
                ShowSplitViewAsync(null);
            }
            else
            {
                var secondaryBrowser = Dialog.SecondaryBrowserColumn;
                secondaryBrowser.Width = new GridLength(0, GridUnitType.Star);
                Dialog.SplitViewSplitter.Width = 0.0;
                // MinWidth is cleared too, because a nonzero minimum would keep the column visible
                // despite its zero star width.
                secondaryBrowser.MinWidth = 0.0;

                // Only on OS builds below 22000 is the split view column also set to zero width.
                if (Environment.OSVersion.Version.Build < 22000)
                {
                    Dialog.SplitViewColumn.Width = new GridLength(0);
                }

                // The container is cleared only after the owner browser's dialog has closed, and
                // only when an owner browser exists.
                if (ownerBrowser != null)
                {
                    await ownerBrowser.CloseDialog(true);
                    Dialog.SplitViewContainer.Children.Clear();
                }
            }
        }
        #endregion

        #region Encryption
        /// <summary>
        /// Passes a null file entry, unlike EncryptItems, and leaves the empty-list check to
        /// PasteItemsAsync.
        /// </summary>
        public async void CreateAndEncryptFolder(BrowserItemViewModel sender)
        {
            var items = Selection.Resolve(sender);
            await PasteItemsAsync(items, null);
        }

        private async Task PasteItemsAsync(List<BrowserItemViewModel> items, FileEntryBase file)
        {
            if (items is not { Count: > 0 })
            {
                return;
            }

            var dialogVm = ContainerExtensions.BuildUp(new EncryptionDialogVm(items, this, file));

            await Dialog.SubDialogOverlay.ShowDialog(new TitledDialogViewModel(dialogVm));

            this.FocusV1();
        }
        #endregion
    }
}
