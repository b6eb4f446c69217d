/*
 * Shows the accounts in a drag-and-drop list dialog and saves the order the user arranges.
 * OnLoaded fills the list from AccountsProvider sorted by OrderIndex. Save turns each list
 * position back into an OrderIndex, writes it through AccountsProvider, refreshes the browser's
 * navigation and current folder, then closes the dialog with true. SettingsService must be
 * assigned before Save runs, because SaveOrderAsync reads settings from it first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using App.Views;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Models;
using DalmeLio.ViewModels.Browser;
using NeatView.Controls;
using NeatView.ViewModels;
using NeatView.Misc;

public sealed class AccountOrderDialogViewModel : DialogViewModel<DragReorderListView>
{
    private readonly CloudBrowserViewModel browser;
    private ISettingsService settingsService;

    public AccountOrderDialogViewModel(CloudBrowserViewModel browser)
    {
        this.browser = browser;
    }

    public override string Title => Loc.Get("Accounts manager");

    public override object Icon => FlatIcon.Get("Users");

    /// <summary>
    /// Each read of the property builds a new command object.
    /// </summary>
    public ICommand CancelCommand => new DelegateCommand(this.Cancel, null);

    public ICommand SaveCommand => new DelegateCommand(this.Save, null);

    public ISettingsService SettingsService
    {
        get => this.settingsService;
        set => this.settingsService = value;
    }

    protected override Task OnLoaded()
    {
        foreach (var account in AccountsProvider.Instance.Accounts.OrderBy(i => i.OrderIndex))
        {
            base.Dialog.ItemList.Items.Add(account);
        }

        return base.OnLoaded();
    }

    private async Task SaveOrderAsync()
    {
        var settings = this.SettingsService.GetSettings<SettingsCommon>();

        // The position becomes the new index: a list rearranged to B, A, C gives B 0, A 1 and C 2.
        for (var index = 0; index < base.Dialog.ItemList.Items.Count; index++)
        {
            var account = (AccountBase) base.Dialog.ItemList.Items[index];

            account.OrderIndex = index;

            // The account whose ID is 1000 also has its position copied into
            // settings.LocalAccountOrder.
            if (account.ID == 1000)
            {
                settings.LocalAccountOrder = index;
            }

            AccountsProvider.Instance.Update(account);
        }

        this.browser.Navigation.Refresh();
        this.browser.Content.CurrentFolder.RefreshSubFolders();

        await base.CloseDialog(true);
    }

    private void Cancel()
    {
        base.CloseDialog(false);
    }

    private void Save()
    {
        // Starts SaveOrderAsync without awaiting it, so the command returns before the updates and
        // the close have finished.
        this.SaveOrderAsync();
    }
}
