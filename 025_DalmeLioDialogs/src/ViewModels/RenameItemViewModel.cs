/*
 * Runs the rename dialog for a browser item. The constructor copies the item's current name into
 * the editable text. The action then renames accounts and storage entries in different ways.
 * Accounts are retitled through the accounts provider. Other entries are renamed through their
 * account's connection manager, and a file-renamed notification is then pushed through
 * TriggerService. TriggerService must therefore be assigned before a non-account item is renamed.
 */
using System.Threading.Tasks;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.ViewModels;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Requests.Notifications.Files;
using NeatView.Controls;

namespace DalmeLio.Dialogs.ViewModels;

public class RenameItemViewModel : UniqueItemNamePromptDialogViewModel
{
    private readonly BrowserItemViewModel _item;
    private ITriggerService? _triggerService;

    public RenameItemViewModel(BrowserItemViewModel item, BrowserItemViewModel parent, BrowserViewModel browser) : base(
        parent, browser)
    {
        _item = item;
        Text = item?.Name;
        IsFolderName = item?.IsDirectory ?? false;
        // Records the starting name next to Text, so at construction both hold the item's current
        // name.
        InitialName = Text;
    }

    public override string Header => Loc.Get("rename");
    public override string Title => Loc.Get("renaming");
    public override object Icon => FlatIcon.Get("fi-br-i-cursor-text");

    public ITriggerService TriggerService
    {
        get => _triggerService;
        set => _triggerService = value;
    }

    protected override async Task OnAction()
    {
        // String equality is ordinal. Changing "report.txt" to "Report.txt" still goes on to
        // rename, but an unchanged name returns without touching anything.
        if (_item.Name == Text)
        {
            return;
        }

        StatusMessage = Loc.Get("renaming_");
        var newName = Text;
        if (_item.Type == StorageEntryType.Account)
        {
            _item.Account.Title = newName;
            AccountsProvider.Instance.Update(_item.Account);
        }
        else
        {
            // Read before Rename so the notification still carries the id the file had beforehand.
            var oldGlobalId = _item.Model.GlobalId;
            await ConnectionManagerProvider.GetConnectionManager(_item.Account).Rename(_item.Model, newName);
            TriggerService.Push(new FileRenamedNotification
            {
                OldGlobalId = oldGlobalId,
                File = _item.Model,
                NewName = newName
            });
        }

        // Only reached after the rename call completes; if it throws, the displayed name stays as
        // it was.
        _item.Name = newName;
    }
}
