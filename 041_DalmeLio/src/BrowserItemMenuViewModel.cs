/*
 * Builds the top-level node of the cloud browser tree, which gathers the user's storage accounts
 * under one folder-like entry. The constructor gives it a dummy folder model. GetContent fills its
 * children with one placeholder copy of itself followed by each account's root folder, and
 * GetSubFolders reuses that list. TriggerService is assigned from outside and is used both to open
 * the add-storage dialog and, in OnBrowserClose, to unsubscribe. Opening the node in main mode
 * shows an accounts dialog, which closing the browser dismisses.
 */
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Notifications;
using DalmeLio.Core.Services;
using DalmeLio.ViewModels.Browser;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

public sealed partial class BrowserItemMenuViewModel : BrowserItemViewModel, IBuildUpInitialize
{
    private readonly CloudBrowserViewModel cloudBrowser;
    /// <summary>
    /// True for the placeholder copy made by GetContent. Such a copy reports no subfolders and
    /// lists no placeholder of its own, which stops the copies from nesting without end.
    /// </summary>
    private readonly bool isChildItem;
    /// <summary>
    /// Set only by OnOpenedInBrowser in main mode and null otherwise, which the null-conditional
    /// call in CloseAccountsDialog allows for.
    /// </summary>
    private CloudAccountsDialogViewModel dialog;
    private ITriggerService triggerService;
    public BrowserItemMenuViewModel(CloudBrowserViewModel cloudBrowser, bool isPlaceholder = false)
    {
        this.cloudBrowser = cloudBrowser;
        isChildItem = isPlaceholder;
        Model = new DummyFileEntry
        {
            Name = StringTable.Lookup(807470362),
            FullName = StringTable.Lookup(807470437),
            ID = StringTable.Lookup(807470362),
            IsDirectory = true,
            Type = StorageEntryType.Folder
        };
        IsExpanded = true;
    }

    private NeatView.Misc.DelegateCommand CreateAddStorageCommand() => new NeatView.Misc.DelegateCommand(OpenAddStorageDialog);
    public ITriggerService TriggerService { get => triggerService; set => triggerService = value; }
    public override string Name => Loc.Get(StringTable.Lookup(807470449));
    /// <summary>
    /// The node refuses folder creation, deletion, upload, transfer and link sharing, because it
    /// stands for the account list rather than a real storage folder.
    /// </summary>
    public override bool CanCreateSubFolder => false;
    public override bool CanBeDeleted => false;
    public override bool CanUploadFileInto => false;
    public override bool CanTransferInto => false;
    public override bool CanBeTransferred => false;
    public override bool CanBeSharedAsLink => false;
    public override bool IsTopLevelTreeItem => true;

    public override System.Collections.Generic.IEnumerable<MenuItem> GetBrowserContextMenuItems()
    {
        yield return new MenuItem
        {
            Header = StringTable.Lookup(807470500),
            Command = CreateAddStorageCommand()
        };
    }

    protected override object GetFolderIcon() => FlatIcon.Get(StringTable.Lookup(807470412));
    public override bool HasSubFolders => !isChildItem;
    public override Task<System.Collections.ObjectModel.ObservableCollection<BrowserItemViewModel>> GetContent(bool reload = false)
    {
        var content = new System.Collections.ObjectModel.ObservableCollection<BrowserItemViewModel>();

        if (!isChildItem)
        {
            content.Add(new BrowserItemMenuViewModel(cloudBrowser, true).BuildUp(false));
        }

        // True only for the top-level node, because only that node adds the placeholder above.
        var hasChildren = content.Count > 0;
        BrowserItemViewModel lastAccountItem = null;
        foreach (var t in AccountsProvider.Instance.Accounts.OrderBy(x => x.OrderIndex))
        {
            // An account whose API or root folder throws is skipped, so the remaining accounts
            // still appear.
            try
            {
                var accountItem = BrowserItem.Create(ApiProvider.GetApi(t).GetRootFolder());
                accountItem.OrderIndex = t.OrderIndex;
                content.Add(accountItem);
                // The ??= operator keeps the first account that loaded, and later accounts do not
                // replace it. Example: a top-level node with accounts ordered A, B yields
                // [placeholder, A, B], and A gets the 15-unit top margin below, which separates it
                // from the placeholder.
                lastAccountItem ??= accountItem;
            }
            catch
            {
                // ignored
            }
        }

        if (hasChildren && lastAccountItem != null)
        {
            lastAccountItem.TreeViewTopMargin = 15;
        }

        return WrapInCompletedTask(content);
    }

    protected override System.Collections.Generic.IEnumerable<BrowserItemViewModel> GetSubFolders()
    {
        if (isChildItem)
        {
            return new System.Collections.Generic.List<BrowserItemViewModel>();
        }

        // GetContent returns an already completed task, so Result returns at once without waiting.
        return GetContent().Result;
    }

    private static Task<System.Collections.ObjectModel.ObservableCollection<BrowserItemViewModel>> WrapInCompletedTask(System.Collections.ObjectModel.ObservableCollection<BrowserItemViewModel> content)
    {
        var taskCompletionSource = new TaskCompletionSource<System.Collections.ObjectModel.ObservableCollection<BrowserItemViewModel>>();
        taskCompletionSource.SetResult(content);
        return taskCompletionSource.Task;
    }

    public override void OnBrowserClose()
    {
        TriggerService.UnsubscribeFromAll(this);
        // Closing the dialog runs through IgnoreExceptions, so a failure there does not stop the
        // base cleanup.
        CommonHelper.IgnoreExceptions(CloseAccountsDialog);
        base.OnBrowserClose();
    }

    public void OnBuiltUp()
    {
    }

    private void OpenAddStorageDialog()
    {
        TriggerService.Push(new OpenAddNewStorageDialog());
    }

    public override void OnOpenedInBrowser()
    {
        // Outside main mode no accounts dialog is created, and dialog stays null.
        if (cloudBrowser.IsMainMode)
        {
            dialog = new CloudAccountsDialogViewModel(this, cloudBrowser).BuildUp(false);
            cloudBrowser.Navigation.SetCurrentDialog(dialog);
            cloudBrowser.ShowInBrowserDialog(dialog);
        }

        base.OnOpenedInBrowser();
    }

    private void CloseAccountsDialog()
    {
        dialog?.CloseDialog(true);
    }
}
