/*
 * Backs a dialog that renames a selected list of browser items in one go. Each change to the name,
 * mode, find/replace, prefix, suffix or numbering settings rebuilds Previews, which holds each
 * item's proposed name and whether that name passes the conflict checks. CanRename drives the
 * Enter-bound RenameCommand and allows it only when every preview is valid and at least one name
 * changes. RenameAsync then renames the changed items one by one through each item's account
 * connection manager and pushes a FileRenamedNotification through TriggerService. It collects any
 * failures and shows them in an error overlay; if there are none, it closes the dialog with a true
 * result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Views;
using DalmeLio.Requests.Notifications.Files;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog;

namespace DalmeLio.Dialogs.ViewModels;

public class BatchRenameDialogViewModel : DialogViewModel<BatchRenameDialog>
{
    /// <summary>
    /// The selected items in numbering order; the preview and the later-item conflict check both
    /// depend on this order.
    /// </summary>
    private readonly List<BrowserItemViewModel> items;
    private readonly BrowserViewModel browser;

    private bool isAdvancedMode;
    private bool addNumbering;
    private string statusText;
    /// <summary>
    /// True while RenameAsync runs, so that CanRename disables the command; it is cleared again
    /// only on the failure path, because success closes the dialog.
    /// </summary>
    private bool isRunning;
    private ITriggerService triggerService;
    private readonly ObservableCollection<BatchRenamePreviewItem> previews;
    private string name = string.Empty;
    private string findText = string.Empty;
    private string replaceText = string.Empty;
    private string prefix = string.Empty;
    private string suffix = string.Empty;
    /// <summary>
    /// Used only in advanced mode with numbering on; simple mode always numbers from 1.
    /// </summary>
    private int startNumber = 1;

    public BatchRenameDialogViewModel ( List<BrowserItemViewModel> items, BrowserViewModel browser )
    {
        this.items = items;
        this.browser = browser;
        previews = new ObservableCollection<BatchRenamePreviewItem>();
    }

    public ITriggerService TriggerService
    {
        get => triggerService;
        set => triggerService = value;
    }

    public override string Title => Loc.Get("dlg_batch_title");

    public override object Icon => FlatIcon.Get("shell32:133");

    protected override ICommand EnterCommand => RenameCommand;

    protected override ICommand EscCommand => CancelCommand;

    public ObservableCollection<BatchRenamePreviewItem> Previews => previews;

    /// <summary>
    /// A new DelegateCommand is built on each read; CanRename is evaluated when WPF re-queries
    /// commands.
    /// </summary>
    public ICommand RenameCommand => new DelegateCommand ( () => _ = RenameAsync(), CanRename );

    public ICommand CancelCommand => new DelegateCommand ( () => _ = CloseDialog(false) );

    public string Name
    {
        get => name;
        set
        {
            // Null becomes empty so that BuildNewName can call Trim and Replace without a null
            // check.
            name = value ?? string.Empty;
            RaisePropertyChanged(nameof(Name));
            RefreshPreviews();
        }
    }

    public bool IsAdvancedMode
    {
        get => isAdvancedMode;
        set
        {
            isAdvancedMode = value;
            RaisePropertyChanged(nameof(IsAdvancedMode));
            RefreshPreviews();
        }
    }

    public string FindText
    {
        get => findText;
        set
        {
            findText = value ?? string.Empty;
            RaisePropertyChanged(nameof(FindText));
            RefreshPreviews();
        }
    }

    public string ReplaceText
    {
        get => replaceText;
        set
        {
            replaceText = value ?? string.Empty;
            RaisePropertyChanged(nameof(ReplaceText));
            RefreshPreviews();
        }
    }

    public string Prefix
    {
        get => prefix;
        set
        {
            prefix = value ?? string.Empty;
            RaisePropertyChanged(nameof(Prefix));
            RefreshPreviews();
        }
    }

    public string Suffix
    {
        get => suffix;
        set
        {
            suffix = value ?? string.Empty;
            RaisePropertyChanged(nameof(Suffix));
            RefreshPreviews();
        }
    }

    public bool AddNumbering
    {
        get => addNumbering;
        set
        {
            addNumbering = value;
            RaisePropertyChanged(nameof(AddNumbering));
            RefreshPreviews();
        }
    }

    public int StartNumber
    {
        get => startNumber;
        set
        {
            startNumber = value;
            RaisePropertyChanged(nameof(StartNumber));
            RefreshPreviews();
        }
    }

    public string StatusText
    {
        get => statusText;
        private set
        {
            statusText = value;
            RaisePropertyChanged(() => StatusText);
        }
    }

    protected override Task OnLoaded ()
    {
        RefreshPreviews();
        Dialog.NameBox.Focus();
        return base.OnLoaded();
    }

    private void RefreshPreviews ()
    {
        // Cleared and refilled rather than replaced, so the bound view keeps the same collection
        // instance.
        Previews.Clear();

        // Names of the items being renamed are excluded from the conflict set below, so an item
        // may take a name an earlier selected item currently holds. This match is case-sensitive, so
        // only an exact name is excluded.
        var takenNames = new HashSet<string>(
            items.Select(item => item.Name) );

        // Folder entries outside the selection form the conflict set, compared ignoring case.
        var existingNames = new HashSet<string>(
            browser.Content.Items
                .Where ( item => !takenNames.Contains(item.Name) )
                .Select ( item => item.Name ),
            StringComparer.OrdinalIgnoreCase );

        // Catches two selected items that produce the same new name: the first one keeps it and
        // each later duplicate is marked invalid.
        var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Example: with StartNumber 8 in advanced numbering mode the first item gets 8; in every
        // other case numbering starts at 1.
        int current = isAdvancedMode && addNumbering ? startNumber : 1;
        // Digits of the largest number used, e.g. start 8 with 5 items gives 12, so width 2 and
        // numbers 08 to 12.
        int padWidth = (current + items.Count - 1).ToString ( ).Length;

        foreach ( var item in items )
        {
            string newName = BuildNewName(item, current, padWidth);
            current++;

            // A name still held by a later selected item is taken when this item is renamed.
            bool valid = IsValidNewName(newName)
                && !existingNames.Contains(newName)
                && !items.Skip(items.IndexOf(item) + 1).Any(later => string.Equals(later.Name, newName, StringComparison.OrdinalIgnoreCase))
                && usedNames.Add(newName);

            // Because && short-circuits, usedNames only records names that passed the earlier
            // checks, so a rejected name never blocks a later item.
            Previews.Add(new BatchRenamePreviewItem(item, newName, valid));
        }

        RaisePropertyChanged(() => Previews);
        // Asks WPF to re-query CanExecute so the Rename button follows the new previews.
        GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested);
    }

    private string BuildNewName ( BrowserItemViewModel item, int number, int padWidth )
    {
        string original = item.Name;
        // Directories keep their whole name as base. For files the last dot splits the name, e.g.
        // "report.final.pdf" gives base "report.final" and extension ".pdf"; a leading dot as in
        // ".env" (dot index 0) is not treated as an extension.
        int dot = item.IsDirectory ? -1 : original.LastIndexOf('.');
        string baseName = dot > 0 ? original.Substring(0, dot) : original;
        string extension = dot > 0 ? original.Substring(dot) : string.Empty;

        if ( !isAdvancedMode )
        {
            // A blank name in simple mode keeps the original, so that preview is unchanged and
            // gets skipped.
            if ( string.IsNullOrWhiteSpace(name) )
                return original;
            // The original base is dropped: Name " Photo ", number 3, width 2 and "a.jpg" give
            // "Photo_03.jpg".
            return name.Trim() + "_" + number.ToString().PadLeft(padWidth, '0') + extension;
        }

        // String.Replace throws on an empty search string, hence the guard; the match is ordinal
        // and replaces every occurrence.
        if ( !string.IsNullOrEmpty(findText) )
            baseName = baseName.Replace(findText, replaceText);

        baseName = prefix + baseName + suffix;

        // Example: prefix "x_", suffix "_y", base "a" and number 7 with width 2 give "x_a_y_07".
        if ( addNumbering )
            baseName += "_" + number.ToString().PadLeft(padWidth, '0');

        return baseName + extension;
    }

    /// <summary>
    /// Only blank names and path separators are rejected here; no other character is checked.
    /// </summary>
    private static bool IsValidNewName ( string newName )
        => !string.IsNullOrWhiteSpace(newName) && newName.IndexOf('/') < 0 && newName.IndexOf('\\') < 0;

    private bool CanRename ()
    {
        if ( isRunning )
            return false;
        if ( Previews.Count == 0 )
            return false;
        // Unchanged previews must be valid too, and at least one preview must actually change.
        return Previews.All(preview => preview.IsValid) && Previews.Any(preview => preview.IsChanged);
    }

    private async Task RenameAsync ()
    {
        isRunning = true;
        GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested);

        // Copied into a list so that the progress count stays fixed and later edits to Previews do
        // not affect the loop.
        var toRename = Previews.Where(preview => preview.IsChanged).ToList();

        var failed = new List<string>();
        int index = 0;

        foreach ( var preview in toRename )
        {
            StatusText = Loc.Get("dlg_batch_progress", ++index, toRename.Count);
            try
            {
                var item = preview.Item;
                // Read before the rename so that the notification carries the id the file had
                // beforehand.
                string oldGlobalId = item.Model.GlobalId;

                await ConnectionManagerProvider
                    .GetConnectionManager(item.Account)
                    .Rename(item.Model, preview.NewName);

                TriggerService.Push(new FileRenamedNotification
                {
                    OldGlobalId = oldGlobalId,
                    File = item.Model,
                    NewName = preview.NewName
                });

                // The item's displayed name changes only after both the rename and the
                // notification succeed.
                item.Name = preview.NewName;
            }
            catch ( Exception exception )
            {
                // A failure does not stop the loop; each failing original name is logged and
                // gathered for the summary.
                Log.Error(exception, "Cannot rename file {Name}", preview.OriginalName);
                failed.Add(preview.OriginalName);
            }
        }

        if ( failed.Count > 0 )
        {
            // The dialog stays open and the command becomes usable again; items renamed earlier in
            // the loop already carry their new names.
            isRunning = false;
            GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested);

            await Dialog.overlay.ShowDialog(
                DialogsUtil.Error(
                    Loc.Get("dlg_batch_failed", string.Join(", ", failed)),
                    "dlg_batch_title",
                    "dlg_close_btn"),
                false, null, true, false );
        }
        else
        {
            // Every changed item was renamed, so the dialog closes with a true result.
            await CloseDialog(true);
        }
    }
}
