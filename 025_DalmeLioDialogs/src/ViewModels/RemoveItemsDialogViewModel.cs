/*
 * Drives a confirmation dialog that removes browser entries or disconnects accounts. The
 * constructor arguments fix the question text, the title and whether accounts are involved, the
 * last taken from the first item only. Confirming removes a single item directly, or queues
 * several on a ParallelTasksWorker and awaits it. Each removal shows a status line, pushes a
 * notification for non-account items and resets navigation history for directories. A failure is
 * stored, logged and cancels the worker, and the dialog then shows an error overlay and closes
 * with false; success closes with true, and closing also cancels the worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Input;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Notifications.File;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Views;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog;

namespace DalmeLio.Dialogs.ViewModels;


public class RemoveItemsDialogViewModel(List<BrowserItemViewModel> items,
        BrowserViewModel browserViewModel)
    : DialogViewModel<RemoveItemsDialog>
{
    private readonly BrowserViewModel _browserViewModel = browserViewModel;
    private readonly List<BrowserItemViewModel> _items = items;
    private readonly ParallelTasksWorker _parallelTasksWorker = new(3);
    private bool _isWorking;
    private Exception? _error;
    private string? _statusText;
    private ITriggerService? _triggerService;
    private string _questionText = GetQuestionText(items);
    /// <summary>
    /// The list must be non-empty because First throws otherwise; only the first item's type
    /// decides whether the dialog disconnects accounts.
    /// </summary>
    private readonly bool _deletingAccount = items.First().Type == StorageEntryType.Account;

    public bool IsAccountsDisconnecting => _deletingAccount;

    public ITriggerService? TriggerService
    {
        set => _triggerService = value;
        get => _triggerService;
    }

    public override object Icon => FlatIcon.Get("flat-ui_icons-trash");

    public string QuestionText
    {
        get => _questionText;
        private set => _questionText = value;
    }

    protected override ICommand EnterCommand => DeleteCommand;

    protected override ICommand EscCommand => CancelCommand;

    public override string Title => CommandTitle;

    protected override Task OnLoaded()
    {
        // The handler is attached once the dialog has loaded, because Dialog is needed to
        // subscribe.
        Dialog.PreviewKeyDown += WindowOnPreviewKeyDown;
        
        return base.OnLoaded();
    }
    
    /// <summary>
    /// Escape is handled here only when the dialog element itself has focus; setting Handled stops
    /// the key from being processed further.
    /// </summary>
    private void WindowOnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == Key.Escape && Dialog.IsFocused)
        {
            e.Handled = true;
            
            CloseDialog(false);
        }
    }

    protected override Task OnClosing(CancelEventArgs args)
    {
        _parallelTasksWorker.Cancel();
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// Example: two folders and one file fail both All checks and get "remove_items_question_1",
    /// while a single file gets "remove_file_question".
    /// </summary>
    private static string GetQuestionText(List<BrowserItemViewModel> items)
    {
        var single = items.Count == 1;

        if (items.First().Type == StorageEntryType.Account)
        {
            return Loc.Get(single ? "remove_account_question" : "remove_accounts_question");
        }

        if (items.All(e => e.IsDirectory))
        {
            return Loc.Get(single ? "remove_folder_question" : "remove_folders_question");
        }

        if (items.All(e => !e.IsDirectory))
        {
            return Loc.Get(single ? "remove_file_question" : "remove_files_question");
        }

        return Loc.Get(single ? "remove_item_question" : "remove_items_question_1");
    }

    /// <summary>
    /// Non-null only for exactly one item, which makes RemoveItemsAsync skip the worker and remove
    /// it directly.
    /// </summary>
    public BrowserItemViewModel? Item { get; } = items.Count == 1 ? items.First() : null;

    public string CommandTitle => IsAccountsDisconnecting ? Loc.Get("disconnect_account") : Loc.Get("remove_command");

    public string? StatusText
    {
        get => _statusText;
        private set
        {
            _statusText = value;
            // Raising the change lets the dialog show the name of the item currently being
            // removed.
            this.RaisePropertyChanged(() => StatusText);
        }
    }

    public ICommand CancelCommand =>
        new DelegateCommand(() =>
        {
            CloseDialog(false);
        });

    /// <summary>
    /// The can-execute check reads _isWorking, so once a removal has started the command reports
    /// that it cannot run again.
    /// </summary>
    public ICommand DeleteCommand =>
        new DelegateCommand(Delete, () => !_isWorking);

    private void Delete()
    {
        RemoveItemsAsync();
    }

    private async Task RemoveItemsAsync()
    {
        _isWorking = true;

        try
        {
            if (Item != null)
            {
                await RemoveItem(Item);
            }
            else
            {
                foreach (var browserItemViewModel in _items)
                {
                    // Each foreach iteration has its own variable, so every queued lambda removes
                    // its own item.
                    _parallelTasksWorker.AddNewWorkItem(() => RemoveItem(browserItemViewModel));
                }
                
                await _parallelTasksWorker.WaitAsync();
            }

            await CloseDialog(true);
        }
        catch (Exception error)
        {
            // The error stored by RemoveItem takes priority over the exception caught here.
            await Dialog.subDialogOverlay.ShowDialog(DialogsUtil.ErrorV2(_error ?? error, "remove_error_title",
                    "remove_error_text"));

            await CloseDialog(false);
        }
    }

    private void RemoveFromBrowserHistory(BrowserItemViewModel itemViewModel)
    {
        // Matching is a case-insensitive prefix test: removing "/Docs" matches a history entry
        // "/docs/Reports", and the whole history is reset, not just that entry.
        if (_browserViewModel.Navigation.NavigationHistory.History.Any(e =>
                e.FullName.StartsWith(itemViewModel.FullName, StringComparison.OrdinalIgnoreCase)))
        {
            _browserViewModel.Navigation.NavigationHistory.Reset();
        }
    }

    private async Task RemoveItem(BrowserItemViewModel itemViewModel)
    {
        StatusText = Loc.Get("remove_item_status", itemViewModel.Name);

        try
        {
            if (itemViewModel.Type == StorageEntryType.Account)
            {
                // Account removal is run through Task.Run so the synchronous call does not block
                // the calling thread.
                await Task.Run(() => AccountsProvider.Instance.RemoveAccount(itemViewModel.Account));
            }
            else
            {
                await ConnectionManagerProvider.GetConnectionManager(itemViewModel.Account).Remove(itemViewModel.Model);

                // TriggerService must be set before a non-account item is removed, because it is
                // dereferenced with the null-forgiving operator.
                TriggerService!.Push(new FileRemovedNotification { File = itemViewModel.Model });
            }

            if (itemViewModel.IsDirectory)
            {
                RemoveFromBrowserHistory(itemViewModel);
            }
        }
        catch (Exception e)
        {
            _error = e;
            
            Log.Error(e, "RemoveItem error {Item} {ProviderName} {FullName}", itemViewModel.ToString(),
                itemViewModel.Account.ProviderName, itemViewModel.FullName);

            // The shared worker is cancelled, and the rethrow lets RemoveItemsAsync's catch report
            // the failure and close the dialog.
            _parallelTasksWorker.Cancel();

            throw;
        }
    }
}
