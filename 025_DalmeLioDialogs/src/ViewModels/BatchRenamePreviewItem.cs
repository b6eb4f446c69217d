/*
 * Holds one row of the batch rename preview: the item, its name when the row was built, the
 * proposed name and the validity result. IsChanged compares ordinally, so a change of case alone
 * counts as a change.
 */
using System;
using DalmeLio.Browser.Item;

namespace DalmeLio.Dialogs.ViewModels;

public class BatchRenamePreviewItem
{
    private readonly BrowserItemViewModel item;
    private readonly string originalName;
    private readonly string newName;
    private readonly bool isValid;

    public BatchRenamePreviewItem ( BrowserItemViewModel item, string newName, bool isValid )
    {
        this.item = item;
        this.originalName = item.Name;
        this.newName = newName;
        this.isValid = isValid;
    }

    public BrowserItemViewModel Item => item;

    public string OriginalName => originalName;

    public string NewName => newName;

    public bool IsValid => isValid;

    public bool IsChanged => !string.Equals(OriginalName, NewName, StringComparison.Ordinal);
}
