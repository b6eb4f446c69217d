/*
 * Backs a confirmation dialog that removes browser items or disconnects accounts. The constructor
 * builds the question text from the item list, and the first item's type decides whether the whole
 * batch counts as accounts. The delete command marks the dialog as started and runs StartWork on a
 * thread-pool task. StartWork queues one job per item on the worker, then waits for all of them.
 * Jobs share m_HasError, which the continuation reads to choose between showing an error dialog
 * and closing with false, or closing with true. Closing the dialog cancels the worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.Views;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels
{
    public class RemoveItemsViewModel : DialogViewModel<RemoveItemsDialog>
    {
        private readonly BrowserViewModel m_Browser;
        private readonly List<BrowserItemViewModel> m_RemoveItems;
        private readonly ParallelTasksWorker m_worker;
        private bool m_Started;
        private bool m_HasError;
        private string m_StatusText;
        private readonly bool m_isAccountsDisconnecting;
        private string m_QuestionText;
        private readonly BrowserItemViewModel m_Item;

        public RemoveItemsViewModel(List<BrowserItemViewModel> items, BrowserViewModel browserViewModel)
        {
            m_RemoveItems = items;
            m_Browser = browserViewModel;
            m_worker = new ParallelTasksWorker(3);
            QuestionText = BuildQuestionText();
            if (items.Count == 1)
            {
                // Only a single-item removal exposes Item; with several items it stays null.
                m_Item = items.First();
            }

            // Enumerable.First throws on an empty list, so the caller must pass at least one item;
            // BuildQuestionText above relies on the same thing.
            this.m_isAccountsDisconnecting = m_RemoveItems.First().Type == StorageEntryType.Account;
        }

        public bool IsAccountsDisconnecting => this.m_isAccountsDisconnecting;

        public string QuestionText
        {
            get => m_QuestionText;
            // Raises no change notification; it is set only in the constructor, before the view
            // binds to it.
            private set
            {
                m_QuestionText = value;
            }
        }

        public BrowserItemViewModel Item => m_Item;

        public string CommandTitle => this.IsAccountsDisconnecting
            ? BrowserActions.Disconnect_account
            : BrowserActions.Remove_item;

        public string StatusText
        {
            get => m_StatusText;
            private set
            {
                m_StatusText = value;
                RaisePropertyChanged(() => StatusText);
            }
        }

        /// <summary>
        /// Each read of the property builds a new command instance.
        /// </summary>
        public ICommand CancelCommand => new DelegateCommand(() =>
        {
            CloseDialog(false);
        });

        public ICommand DeleteCommand => new DelegateCommand(() =>
        {
            // Setting the flag first makes the can-execute predicate below false, so the removal
            // cannot be started a second time.
            m_Started = true;
            // StartWork blocks on the worker, so it runs off the UI thread; the continuation runs
            // after it ends, whether or not it faulted.
            Task.Run(StartWork).ContinueWith(RemoveDisconnected);
        }, () => !m_Started);
        

        public override string Title => CommandTitle;

        protected override Task OnClosing(CancelEventArgs args)
        {
            m_worker.Cancel();

            return Task.CompletedTask;
        }

        protected override Task OnLoaded()
        {
            // Puts keyboard focus on the view's m_Text element as soon as the dialog loads.
            Dialog.m_Text.Focus();

            return base.OnLoaded();
        }

        /// <summary>
        /// Checks run in order: account first, then all volumes, then all bookmarked; otherwise the
        /// local-machine suffix stays. For example, two bookmarked files give Item, Text_these and
        /// FromBookmarks followed by Text_s.
        /// </summary>
        private string BuildQuestionText()
        {
            var template = BrowserActions.Remove1_ItemsQuestion;
            
            // True means exactly one item, and it picks both the singular pronoun and the
            // unpluralized suffix.
            var count = m_RemoveItems.Count == 1;
            var item = BrowserActions.Item;
            var suffix = BrowserActions.FromLocalMachine;

            if (m_RemoveItems.First().Type == StorageEntryType.Account)
            {
                item = BrowserActions.Account;
                suffix = BrowserActions.FromTheProgram;
            }
            else if (m_RemoveItems.All(i => i.IsVolume))
            {
                suffix = BrowserActions.FromLocalMachine;
            }
            else if (m_RemoveItems.All(i => i.IsBookmarked))
            {
                suffix = BrowserActions.FromBookmarks;
            }

            return string.Format(template, item,  count ? BrowserActions.Text_this : BrowserActions.Text_these,
                count ? suffix : suffix + BrowserActions.Text_s);
        }

        private void StartWork()
        {
            foreach (var removeItem in m_RemoveItems)
            {
                m_worker.AddNewWorkItem(() =>
                {
                    StatusText = BrowserActions._Removing_ + removeItem.Name + BrowserActions.___;
                    try
                    {
                        if (removeItem.Type == StorageEntryType.Account)
                        {
                            AccountsManager.Instance.RemoveAccount(removeItem.Account);
                        }
                        else
                        {
                            // Blocks the job until the asynchronous removal finishes, so any
                            // failure is thrown into the catch below.
                            ConnectionManagerProvider.GetConnectionManager(removeItem.Account).Remove(removeItem.Model).GetAwaiter().GetResult();
                        }
                        
                        // Runs only after a removal succeeds, because an exception skips straight
                        // to the catch.
                        if (removeItem.IsDirectory)
                        {
                            ReselectSelectedItemIfNeeded(removeItem);
                        }
                    }
                    catch (Exception)
                    {
                        // The exception is swallowed; one failure marks the whole batch as failed
                        // but does not stop the other items.
                        m_HasError = true;
                    }
                });
            }
            
            // Returns only after the queued jobs end, so the continuation reads the final error
            // flag.
            m_worker.Wait();
        }

        private void ReselectSelectedItemIfNeeded(BrowserItemViewModel removeItem)
        {
            // If the removed directory appears anywhere in the history, the whole history is
            // cleared.
            if (m_Browser.Navigation.NavigationHistory.History.Any(c => c == removeItem))
            {
                m_Browser.Navigation.NavigationHistory.Reset();
            }
        }

        /// <summary>
        /// Ignores the finished task's state; only m_HasError decides the result, and the error
        /// dialog is awaited before the dialog closes.
        /// </summary>
        private async Task RemoveDisconnected(Task arg)
        {
            if (m_HasError)
            {
                await Dialog.m_ErrorDialogContainer.ShowDialog(DialogsUtil.Error(), false);
                CloseDialog(false);
            }
            else
            {
                CloseDialog(true);
            }
        }
    }
}
