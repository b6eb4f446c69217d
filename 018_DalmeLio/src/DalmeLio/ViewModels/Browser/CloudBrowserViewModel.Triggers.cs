/*
 * Command handlers for the cloud browser: creating folders, renaming, pulling items in from a
 * remote location, sharing and unsharing links, and removing items. Most handlers take their
 * target from an explicit item argument, fall back to the current selection, and show a dialog on
 * the shared sub-dialog overlay before acting on its result. Removal remembers the lowest list
 * position among the removed items so that a neighbouring item can be selected once they
 * disappear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Browser.Notifications;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Dialogs.ViewModels;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.ViewModels.Browser
{
    public partial class CloudBrowserViewModel : BrowserViewModel
    {
        private async void TriggerNewFolder(BrowserItemViewModel item)
        {
            var items = Selection.Items.ToList();
            // A non-null item replaces the selection entirely, so only that item goes into the
            // notification.
            if (item != null)
            {
                items = new List<BrowserItemViewModel> { item };
            }

            TriggerService.Push(new CreateFolderNotificationFromBrowser(items, this, Content.CurrentFolder));
        }

        private async void TriggerRenameCommand(BrowserItemViewModel item)
        {
            var list = Selection.Resolve(item);
            if (!list.Any())
            {
                return;
            }

            // A null result stops the handler before any items are transferred.
            var result = await CreateFileEntryAsync();

            if (result == null)
            {
                return;
            }

            await TransferItemsAsync(list, result);
        }

        private async void TriggerTransferCommand()
        {
            // The picker gets its own new CloudBrowserViewModel rather than this one, and allows
            // multiple selections.
            var dialog = new SelectItemDialogViewModel(new CloudBrowserViewModel(null, null).BuildUp(),
                ItemSelectionMode.MultiSelect, Loc.Get("SelectRemote"))
                .BuildUp();

            var titledDialog = new TitledDialogViewModel(dialog, true);

            await Dialog.SubDialogOverlay.ShowDialog(titledDialog);

            // A null SelectedItems skips the transfer, but focus is still restored below.
            if (dialog.SelectedItems != null)
            {
                var from = Content.CurrentFolder.Account.ID;
                // Every picked item must share the current folder's account ID. A single item from
                // another account shows an error, and nothing is transferred.
                var anyExternal = dialog.SelectedItems.Any(source => source.Account.ID != from);

                if (anyExternal)
                {
                    await Dialog.SubDialogOverlay.ShowDialog(
                        DialogsUtil.Error(Loc.Get("TransferSelectRemote"), "Dialog.Error", "Ok")
                    );
                }
                else
                {
                    // The transfer is not awaited. TransferCompleted runs as its continuation, so
                    // focus returns before the transfer finishes.
                    TransferService.StartNew(dialog.SelectedItems.Select(x => x.Model).ToList(), Content.CurrentFolder.Model, false, this, false, null)
                        .ContinueWith(TransferCompleted);
                }
            }

            this.FocusV1();
        }

        private async void TriggerAddFolders()
        {
            // Clears the existing selection so that only the newly created folders end up selected
            // afterwards.
            foreach (var x in Content.Items)
            {
                x.IsSelected = false;
            }

            var vm = new CreateDirectoryViewModel(Content.CurrentFolder, this);
            var titledDialog = new TitledDialogViewModel(vm, false);

            await Dialog.SubDialogOverlay.ShowDialog(titledDialog);

            if (vm.Result != null)
            {
                // Selects the created folders after a 200 ms delay, then has WPF re-evaluate
                // command CanExecute states.
                this.SelectItemsWithDelay(vm.Result, 200);
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private async void TriggerShareLink(BrowserItemViewModel item)
        {
            // With neither an argument nor a single selected item, no dialog is shown.
            if (item == null)
            {
                item = Selection.Item;
            }

            if (item != null)
            {
                var dialog = new CopyCliReferenceDialogViewModel(item.Account, item.Model)
                    .BuildUp();
                await Dialog.SubDialogOverlay.ShowDialog(dialog);
            }
        }

        private async void TriggerUnshare(BrowserItemViewModel item)
        {
            if (item == null)
            {
                item = Selection.Item;
            }

            if (item == null)
            {
                return;
            }

            var dialog = new UnshareDialogViewModel(item)
                .BuildUp();
            await Dialog.SubDialogOverlay.ShowDialog(DialogsUtil.AsTitleDialog(dialog, true));

            this.FocusV1();
        }

        private async void TriggerRemove(BrowserItemViewModel item)
        {
            var items = Selection.Items.ToList();
            if (item != null)
            {
                items = new List<BrowserItemViewModel> { item };
            }

            var listView = Window.ListView;
            // Lowest list index among the items to remove. Removing rows 3 and 7 gives 3. An empty
            // list gives -1, which later skips reselection.
            var selectedIndex = items.Count == 0
                ? -1
                : items.Min(selected => listView.GetIndex(selected));

            var vm = new RemoveItemsDialogViewModel(items, this)
                .BuildUp();
            var titlledVM = DialogsUtil.AsTitleDialog(vm, true);

            await Dialog.SubDialogOverlay.ShowDialog(titlledVM);

            // When the explicit item is the current folder itself, the browser handles the
            // folder's deletion and returns without restoring focus.
            if (vm.DialogResult && item?.ID == Content.CurrentFolder.ID)
            {
                Content.OnCurrentFolderDeleted(Content.CurrentFolder);
                return;
            }
            else if (vm.DialogResult && selectedIndex >= 0)
            {
                await ReorderItemsAsync(items, selectedIndex);
            }

            this.FocusV1();
        }

        private async Task ReorderItemsAsync(List<BrowserItemViewModel> items, int selectedIndex)
        {
            var listView = Window.ListView;

            // Polls every 50 ms, at most 40 times (about two seconds), until no removed item is
            // still contained. After that it continues regardless.
            for (var i = 0; i < 40 && items.Any(ContainsItem); i++)
            {
                await Task.Delay(50);
            }

            // Skips reselection when something is already selected or the list is empty.
            if (Selection.HasSelection || listView.Items.Count == 0)
            {
                return;
            }

            // Clamps to the last row. If removal started at index 5 and only 4 rows remain, index
            // 3 is selected.
            var index = Math.Min(selectedIndex, listView.Items.Count - 1);
            if (listView.Items[index] is BrowserItemViewModel followUp)
            {
                this.SelectItems(new List<FileEntryBase> { followUp.Model });
            }
        }
    }
}
