/*
 * Tells the user that a named account is missing, and offers to add one or to close.
 */
using DalmeLio.Apps.Views;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models.Notifications;
using DalmeLio.Core.Services;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Apps.ViewModels;

public class NoRequiredAccountDialogViewModel(string accountName) : DialogViewModel<NoRequiredAccountDialog>
{
    public ITriggerService? TriggerService { get; set; }

    public string Header => Loc.Get("NoRequiredAccountHeader", [accountName]);

    public System.Windows.Input.ICommand AddNewAccountCommand => new DelegateCommand(AddNewAccountCommandAction);
    public System.Windows.Input.ICommand CloseCommand => new DelegateCommand(CloseCommandAction);

    private void AddNewAccountCommandAction()
    {
        // TriggerService must be set before this command runs, since it is dereferenced without a
        // null check. It requests the add-storage dialog and then closes with a true result.
        TriggerService!.Push(new OpenAddNewStorageDialog());
        CloseDialog(true);
    }

    private void CloseCommandAction()
    {
        CloseDialog(false);
    }
}
