/*
 * First wizard page: picks the single folder to monitor and warns when another watcher already
 * monitors that folder. The constructor sets up the folder picker from the context item and keeps
 * the other watchers. Validate runs on load and on every picker selection change, and each run
 * replaces Messages. NEXT needs no error messages and at least one picked item. It writes the
 * picked folder and its parent back into the context item and moves on to the settings page.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DalmeLio.Core.Misc;
using DalmeLio.Models.FolderNotification;
using DalmeLio.BackupSync.Views.FolderNotifications;
using NeatView.ViewModels;
using NeatView.Misc;
using DalmeLio.Dialogs;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Browser.Browser;
using DalmeLio.Models;
using NeatView.Controls;
using Serilog;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications.Wizard
{
    internal class FolderNotificationsSourceTargetItemsPageVm : WizardPageDialogViewModel<FolderNotificationSelectSourceItemsDialog>, IWizardPage
    {
        private readonly FolderNotificationAddNewWizardContext _wizardContext;
        /// <summary>
        /// Null when no watcher collection is given, which turns off the duplicate check.
        /// </summary>
        private readonly List<FolderNotificationItemVm> _otherWatchers;

        public List<UiMessage> Messages { get; private set; } = new List<UiMessage>();

        public FolderNotificationsSourceTargetItemsPageVm(FolderNotificationAddNewWizardContext wizardContext, ObservableCollection<FolderNotificationItemVm> allWatchers)
        {
            _wizardContext = wizardContext;

            if (allWatchers != null)
            {
                // every folder notification except the one currently being edited
                _otherWatchers = allWatchers.Where(c => c.Name != wizardContext.Model.Name).ToList();
            }

            // The picker starts from the context item's current folder and parent, so an edit
            // shows the existing choice. It opens its dialog in the wizard's overlay and allows a
            // single folder only.
            MonitoredFolderButtonViewModel = new ItemButtonViewModel(wizardContext.FolderNotificationItem.MonitoredFolder, wizardContext.FolderNotificationItem.MonitoredFolderParent)
            {
                DialogOverlay = wizardContext.Overlay,
                DialogTitle = "Please select the folder to monitor",
                ItemSelectionMode = ItemSelectionMode.Folder | ItemSelectionMode.SingleItem
            }.BuildUp();

            MonitoredFolderButtonViewModel.SelectionChanged += OnChanged;
        }

        [Obfuscation(Exclude = true, Feature = "renaming")]
        public ICommand GoNextCommand
        {
            get
            {
                return new DelegateCommand(OnGoNext, () =>
                {
                    // The duplicate-folder message is a warning, not an error, so it does not
                    // block NEXT; only an empty selection does.
                    return Messages.All(c => c.IsError == false) && MonitoredFolderButtonViewModel.Items.Any();
                });
            }
        }

        public override string Title
        {
            get
            {
                if (!_wizardContext.IsEdit)
                {
                    return "Create Folder Watcher (1/3)";
                }

                return "Edit Folder Watcher (1/3)";
            }
        }

        public override IWizardPage NextPage { get; set; }

        public ItemButtonViewModel MonitoredFolderButtonViewModel { get; }

        private void OnGoNext()
        {
            // The next page is created before the picker values are copied, but it holds the same
            // context and so sees them.
            NextPage = new FolderNotificationSettingsPageWizardVm(_wizardContext).BuildUp();
            _wizardContext.FolderNotificationItem.MonitoredFolderParent = MonitoredFolderButtonViewModel.ParentFolder;
            // The picker allows a single folder, so the first selected item is the monitored
            // folder.
            _wizardContext.FolderNotificationItem.MonitoredFolder = MonitoredFolderButtonViewModel.Items.FirstOrDefault();
            CloseDialog(true);
        }

        public override List<MenuItem> Buttons
        {
            get
            {
                return new List<MenuItem>
                {
                    MenuItemFactory.Create("NEXT", GoNextCommand)
                };
            }
        }

        private void OnChanged(object sender, System.EventArgs e)
        {
            Validate();
        }

        protected override Task OnLoaded()
        {
            Validate();
            return Task.CompletedTask;
        }

        private void Validate()
        {
            var msgs = new List<UiMessage>();

            try
            {
                var picked = MonitoredFolderButtonViewModel.Item;

                // A folder counts as taken when another watcher's folder has the same ID and the
                // same AccountId. For example, the same folder ID under a different account gives
                // no warning.
                if (_otherWatchers != null && picked != null &&
                    _otherWatchers.Any(c => c.MonitoredFolder != null &&
                                            c.MonitoredFolder.ID == picked.ID &&
                                            c.MonitoredFolder.AccountId == picked.AccountId))
                {
                    msgs.Add(UiMessage.AsWarning("This folder is already monitored by another folder watcher."));
                }
            }
            catch (System.Exception exc)
            {
                // Any exception is logged and leaves the list empty, because the only add is the
                // last step inside the try.
                Log.Error(exc, "Folder notification monitored-folder validation");
            }

            // Messages is replaced rather than modified, so the change is raised by hand for the
            // view to pick up the new list.
            Messages = msgs;
            RaisePropertyChanged(() => Messages);
        }
    }
}
