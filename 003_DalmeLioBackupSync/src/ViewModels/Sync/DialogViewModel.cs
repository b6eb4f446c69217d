/*
 * Drives the sync list dialog. ViewModelService supplies the item view, which is sorted and
 * filtered through this class's Filter predicate, and edits to FilterText refresh that view. Add
 * and Edit both open the same two-page wizard on SubDialogOverlay, passing SubDialogOverlay2 for
 * the folder pickers the wizard opens. Remove only calls Service; the row itself leaves the list
 * only through ViewModelService's removed-notification handler. ItemsView stays null until
 * OnLoaded has run.
 */
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;
using DalmeLio.BackupSync.ViewModels.Sync.Wizard;
using DalmeLio.BackupSync.Views.Sync;
using DalmeLio.BackupSync.Views.Sync.Wizard;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Extras.ViewModels.Activity;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.Requests.Services;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.Sync
{
    internal class DialogViewModel : DialogViewModel<SyncDialog>
    {
        private string _filterText;

        [Obfuscation(Exclude = true, Feature = "renaming")]
        public ISyncRequestsService Service { get; set; }

        [Obfuscation(Exclude = true, Feature = "renaming")]
        public ViewModelService ViewModelService { get; set; }

        [Obfuscation(Exclude = true, Feature = "renaming")]
        public ITriggerService TriggerService { get; set; }

        /// <summary>
        /// Null until ViewModelService has loaded. Load replaces the view object, which is why
        /// OnLoaded raises a change for this property.
        /// </summary>
        public ICollectionView ItemsView
        {
            get
            {
                return ViewModelService?.View;
            }
        }

        /// <summary>
        /// Each read builds a new command. It is reached only through the Remove menu entry, which
        /// passes the row's ItemViewModel.
        /// </summary>
        private ICommand RemoveCommand
        {
            get
            {
                return new DelegateCommand<ItemViewModel>(OnRemove);
            }
        }

        public ICommand EditCommand
        {
            get
            {
                return new DelegateCommand<ItemViewModel>(OnEdit);
            }
        }

        public ICommand AddNewCommand
        {
            get
            {
                return new DelegateCommand(OnAddNew);
            }
        }

        public ICommand ShowSettingsPageCommand
        {
            get
            {
                return new DelegateCommand(OnShowSettingsPage);
            }
        }

        public ICommand ShowHistoryDialogCommand
        {
            get
            {
                return new DelegateCommand(OnShowHistory);
            }
        }

        /// <summary>
        /// Rebuilt on every read, so the menu holds the Edit and Remove entries with fresh command
        /// instances each time.
        /// </summary>
        public System.Collections.Generic.List<MenuItem> MoreActionsItemsSource
        {
            get
            {
                return new System.Collections.Generic.List<MenuItem>
                {
                    MenuItemFactory.Create("Edit", EditCommand),

                    MenuItemFactory.Create("Remove", RemoveCommand, FlatIcon.Get("DeleteIcon")),
                };
            }
        }

        public string FilterText
        {
            get
            {
                return _filterText;
            }
            set
            {
                // An unchanged value skips both the view refresh and the change notification.
                if (value == _filterText) return;
                _filterText = value;

                // Refreshing reruns Filter over every item, so the list matches the new text.
                GuiUtils.Invoke(() =>
                {
                    ItemsView?.Refresh();
                }, true);

                RaisePropertyChanged();
            }
        }

        private bool Filter(object obj)
        {
            var item = (ItemViewModel)obj;

            // Null or empty text shows all items. Otherwise the source folder name must contain
            // the text, ignoring case; for example, "doc" matches "MyDocuments".
            if (string.IsNullOrEmpty(FilterText))
            {
                return true;
            }

            return item.SourceFolder.Name.ContainsCaseInsensitive(FilterText);
        }

        /// <summary>
        /// The context constructor copies obj's model and sets IsEdit, so the wizard edits a copy
        /// and its last page calls Update instead of Add.
        /// </summary>
        private void OnEdit(ItemViewModel obj)
        {
            var context = new AddNewWizardContext(obj)
            {
                Overlay = Dialog.SubDialogOverlay2
            };

            context.WizardDialog = new WizardViewModel(
                new SelectSourceTargetFoldersWizardPageViewModel(context));

            var dialog = new WizardDialogViewModel(context);

            Dialog.SubDialogOverlay.ShowDialog(dialog);
        }

        /// <summary>
        /// Starts from a blank SyncItem with IsEdit false, so the wizard's final page calls Add.
        /// </summary>
        private void OnAddNew()
        {
            var context = new AddNewWizardContext
            {
                Overlay = Dialog.SubDialogOverlay2
            };

            context.WizardDialog = new WizardViewModel(
                new SelectSourceTargetFoldersWizardPageViewModel(context));

            var dialog = new WizardDialogViewModel(context);

            Dialog.SubDialogOverlay.ShowDialog(dialog);
        }

        private void OnShowSettingsPage()
        {
            TriggerService.Push(new ShowSettingsPageNotification
            {
                Page = typeof(SettingsPageViewModel)
            });
        }

        /// <summary>
        /// Load creates Items and the view. The filter predicate is installed afterwards, and the
        /// ItemsView change then lets bindings pick up the new view object.
        /// </summary>
        protected override async System.Threading.Tasks.Task OnLoaded()
        {
            await ViewModelService.Load();

            ViewModelService.SetFilter(Filter);

            RaisePropertyChanged(nameof(ItemsView));
        }

        private void OnShowHistory()
        {
            ActivityPageVm.Open(null, null, null);
        }

        private void OnRemove(ItemViewModel item)
        {
            // A null item is ignored. This method does not touch the list itself.
            if (item == null) return;

            Service.Remove(item.Id);
        }
    }
}
