/*
 * Dialog view model that offers a fixed list of three selectable fields and preselects the ones
 * named in the caller's list. OK closes the dialog with true and Cancel closes it with false.
 * Afterwards GetSelectedPaths reports the names of the checked items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using App.Views;

using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

internal sealed class ItemSelectionDialogViewModel : DialogViewModel<ItemSelectionDialogView>
{
    public ItemSelectionDialogViewModel(List<string> selectedFields)
    {
        Initialize(selectedFields);
    }

    public override string Title => ".kitbackup";

    public List<SelectableItemViewModel> Items { get; set; }

    /// <summary>
    /// A new command instance is created each time this property is read.
    /// </summary>
    public ICommand CancelCommand => new DelegateCommand(Cancel);

    public ICommand OkCommand => new DelegateCommand(ConfirmCreate);

    private void Initialize(List<string> selectedFields)
    {
        Items = new List<SelectableItemViewModel>
        {
            new SelectableItemViewModel("Id", "Id"),
            new SelectableItemViewModel("Root", "Root"),
            new SelectableItemViewModel("Name", "Title"),
        };

        // A null list preselects nothing. Each name is compared case-sensitively with the items'
        // Name, and names that match no item are ignored.
        foreach (string item in selectedFields ?? new List<string>())
        {
            SelectableItemViewModel field = Items.FirstOrDefault(innerField => innerField.Name == item);
            if (field != null)
                field.IsSelected = true;
        }
    }

    private void ConfirmCreate()
    {
        CloseDialog(true);
    }

    public List<string> GetSelectedPaths()
    {
        // Results follow the fixed list order, not the order given to the constructor.
        return Items.Where(f => f.IsSelected).Select(f => f.Name).ToList();
    }

    private void Cancel()
    {
        CloseDialog(false);
    }
}
