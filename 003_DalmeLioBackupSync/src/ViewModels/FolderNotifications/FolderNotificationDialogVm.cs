/*
 * View model for the folder notification list dialog, with commands to add, edit, remove, run,
 * pause or resume, and inspect items. Items and their ICollectionView come from
 * FolderNotificationViewModelService. OnLoaded waits for the load, installs Filter and refreshes
 * the view. FilterText and the optional missed-run list both feed Filter, and changing either
 * needs a Refresh to take effect. Confirmation prompts appear in the overlay inside the item's own
 * list row when that row exists, otherwise in the dialog-wide overlay. Changes are sent to
 * FolderNotificationService by item Id or by model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DalmeLio.BackupSync.ViewModels.FolderNotifications.Dialogs;
using DalmeLio.BackupSync.ViewModels.FolderNotifications.Wizard;
using DalmeLio.BackupSync.Views.FolderNotifications;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Extras.ViewModels.Activity;
using DalmeLio.Models.Activity;
using DalmeLio.Models.FolderNotification;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.Requests.Services;
using GalaSoft.MvvmLight.Ioc;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.Misc.UndoCoordinator;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications
{

    internal class FolderNotificationDialogVm : DialogViewModel<FolderNotificationDialog>
    {
        private readonly FolderNotificationBrowserItemVm _item;

        [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
        public IFolderNotificationRequestsService FolderNotificationService { get; set; }

        [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
        public DalmeLio.Core.Services.ITriggerService TriggerService { get; set; }

        [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
        public FolderNotificationViewModelService FolderNotificationViewModelService { get; set; }
        public FolderNotificationDialogVm()
        {
        }

        /// <summary>
        /// Null until the service is injected. Refreshing this view re-runs Filter over every item.
        /// </summary>
        public ICollectionView ItemsView => FolderNotificationViewModelService?.View;
        /// <summary>
        /// Each read of a command property builds a new command instance.
        /// </summary>
        public ICommand RemoveCommand => new DelegateCommand<FolderNotificationItemVm>(OnRemove);
        public ICommand EditCommand => new DelegateCommand<FolderNotificationItemVm>(OnEdit);

        /// <summary>
        /// Enabled only for an item whose status is Active. A null parameter gives a null status,
        /// which is not Active, so the command is disabled.
        /// </summary>
        public ICommand RunNowCommand => new DelegateCommand<FolderNotificationItemVm>(OnRunNow,
            x => x?.Status == FolderNotificationStatus.Active);

        /// <summary>
        /// Disabled while the item's status is SchedulerRunning.
        /// </summary>
        public ICommand TogglePauseCommand => new DelegateCommand<FolderNotificationItemVm>(OnTogglePause, 
            x => x?.Status != FolderNotificationStatus.SchedulerRunning);

        public ICommand ShowSettingsPageCommand => new DelegateCommand(OnShowSettingsPage);
        public ICommand ShowLogCommand => new DelegateCommand<FolderNotificationItemVm>(OnShowLog);
        public ICommand AddNewCommand => new DelegateCommand(OnAddNew);
        public ICommand ClearMissedRunsFilterCommand => new DelegateCommand(OnClearMissedRunsFilter);
        public ICommand RunMissedRunFolderNotificationsCommand => new DelegateCommand(OnRunMissedRunFolderNotifications);
        public ICommand ShowStatusInfoCommand => new DelegateCommand<FolderNotificationItemVm>(OnShowStatusInfo);
        public ICommand ShowHistoryCommand => new DelegateCommand<FolderNotificationItemVm>(OnShowHistory);
        /// <summary>
        /// Null means no missed-run restriction. A list limits the view to items whose Name equals
        /// a Name in the list.
        /// </summary>
        public List<FolderNotificationItem> FilterByMissedFolderNotifications { get; set; }


        /// <summary>
        /// Flips a paused item to Active and any other item to Paused, then passes the item's Model
        /// to the service's Update.
        /// </summary>
        private void OnTogglePause(FolderNotificationItemVm obj)
        {
            if (obj.IsPaused)
            {
                obj.Status = FolderNotificationStatus.Active;
            }
            else
            {
                obj.Status = FolderNotificationStatus.Paused;
            }

            FolderNotificationService.Update(obj.Model);
        }

        private FolderNotificationItemVm _selectedItem;
        public FolderNotificationItemVm SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Returns early when the same item is set again, so no change event is raised.
                if (Equals(value, _selectedItem)) return;
                _selectedItem = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The notification is run only when the user answers Yes in the confirmation shown in the
        /// item's overlay.
        /// </summary>
        private async void OnRunNow(FolderNotificationItemVm vm)
        {
           var d = GetItemDialog(vm);
            var dlg = new TextMessageDialogViewModel("Run this folder notification now?",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            await d.ShowDialog(dlg);

            if (dlg.Result == MessageBoxResult.Yes)
            {
                FolderNotificationService.Run(vm.Id);
            }
        }

        /// <summary>
        /// Finds the ListBoxItem generated for vm and looks up its template part
        /// PART_SubDialogOverlay. If the row has no container yet, the part is missing, or the
        /// lookup throws, it falls back to Dialog.SubDialogOverlay.
        /// </summary>
        private SubDialogOverlay GetItemDialog(FolderNotificationItemVm vm)
        {
            SubDialogOverlay d = null;
            try
            {
                var container = (ListBoxItem)Dialog.ListView.ItemContainerGenerator.ContainerFromItem(vm);
                if (container != null)
                {
                    d = container.Template.FindName("PART_SubDialogOverlay", container) as SubDialogOverlay;
                }
            }
            catch (Exception e)
            {
            }

            return d ?? Dialog.SubDialogOverlay;
        }

        private string _filterText;
        public string FilterText
        {
            get
            {
                return _filterText;
            }

            set
            {
                // Unchanged text skips both the refresh and the change notification.
                if (value == _filterText)
                {
                    return;
                }

                _filterText = value;

                GuiUtils.Invoke(() =>
                {
                    // Refresh re-evaluates Filter, so the new text applies at once.
                    ItemsView?.Refresh();
                });

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Opens the same wizard as OnAddNew but seeds the context with the existing item. The
        /// wizard appears in SubDialogOverlay, and the context gets SubDialogOverlay2.
        /// </summary>
        private void OnEdit(FolderNotificationItemVm obj)
        {
            var context = new FolderNotificationAddNewWizardContext(obj)
            {
                Overlay = Dialog.SubDialogOverlay2
            };

            // The first wizard page receives the full item list from the view model service.
            context.WizardDialog = new WizardViewModel(new FolderNotificationsSourceTargetItemsPageVm(context, FolderNotificationViewModelService.Items).BuildUp());
            var dlg = new WizardDialogViewModel(context);
            Dialog.SubDialogOverlay.ShowDialog(dlg);
        }

        private void OnAddNew()
        {
            var context = new FolderNotificationAddNewWizardContext()
            {
                Overlay = Dialog.SubDialogOverlay2
            };

            context.WizardDialog = new WizardViewModel(new FolderNotificationsSourceTargetItemsPageVm(context, FolderNotificationViewModelService.Items).BuildUp());
            var dlg = new WizardDialogViewModel(context);
            Dialog.SubDialogOverlay.ShowDialog(dlg);
        }

        /// <summary>
        /// Load must finish before SetFilter and Refresh so the filter runs over the loaded items.
        /// ItemsView is then announced again so bindings read the service's view.
        /// </summary>
        protected override async Task OnLoaded()
        {
            await FolderNotificationViewModelService.Load();
            FolderNotificationViewModelService.SetFilter(Filter);
            ItemsView.Refresh();
            RaisePropertyChanged(() => ItemsView);
        }

        protected override Task OnClosing(CancelEventArgs args)
        {
            // Drops any trigger subscriptions held for this instance before the base closing logic
            // runs.
            TriggerService.UnsubscribeFromAll(this);
            return base.OnClosing(args);
        }

        /// <summary>
        /// The two conditions are combined with AND. For example, with FilterText "doc" and a
        /// missed list holding only "Docs", the item "Docs" is shown, while "MyDocs" passes the
        /// text test but fails the list test and is hidden. An empty missed list hides every item.
        /// </summary>
        private bool Filter(object obj)
        {
            // The cast expects the view to hold only FolderNotificationItemVm objects.
            var vm = (FolderNotificationItemVm) obj;
            bool isMatch = true;

            if (!string.IsNullOrEmpty(FilterText))
            {
                // Only the text match ignores case. The missed-list check below uses exact string
                // equality.
                isMatch = CommonHelper.ContainsCaseInsensitive(vm.Name, FilterText);
            }

            if (FilterByMissedFolderNotifications != null)
            {
                isMatch = isMatch && FilterByMissedFolderNotifications.Any(c => c.Name == vm.Name);
            }

            return isMatch;

        }

        private async void OnRemove(FolderNotificationItemVm folderNotificationItem)
        {
            var d = GetItemDialog(folderNotificationItem);
            var dlg = new TextMessageDialogViewModel("Remove this folder notification? (Only settings, not files)",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            await d.ShowDialog(dlg);

            if (dlg.Result == MessageBoxResult.Yes)
            {
                FolderNotificationService.Remove(folderNotificationItem.Id);
            }
        }

        private void OnShowLog(FolderNotificationItemVm vm)
        {
            // A command fired without a parameter uses the selected item. If both are null, a null
            // Id and Name are passed to the activity page.
            var selectedItem = vm ?? _selectedItem;
            ActivityPageVm.Open(ActivitySource.FolderNotification, selectedItem?.Id, selectedItem?.Name);
        }

        private void OnShowSettingsPage()
        {
            TriggerService.Push(new ShowSettingsPageNotification()
            {
                Page = typeof(FolderNotificationSettingsVm)
            });
        }

        private async void OnShowStatusInfo(FolderNotificationItemVm vm)
        {
            // The nullable run status below maps to a message and icon. Any value not listed,
            // including null, falls to "Unknown status" with a question icon.
            if (vm == null) return;

            DalmeLio.Models.FolderNotification.FolderNotificationRunStatus? runStatus = vm.FolderNotificationRunStatus;
            var d = GetItemDialog(vm);
            var (message, image) = runStatus switch
            {
                DalmeLio.Models.FolderNotification.FolderNotificationRunStatus.NotRun => ("This folder notification has not been run yet.",
                    MessageBoxImage.Information),
                DalmeLio.Models.FolderNotification.FolderNotificationRunStatus.Running => ("Folder notification is currently running.",
                    MessageBoxImage.Information),
                DalmeLio.Models.FolderNotification.FolderNotificationRunStatus.LastRunSuccessful => ("Last folder notification completed successfully.",
                    MessageBoxImage.Information),
                DalmeLio.Models.FolderNotification.FolderNotificationRunStatus.LastRunSomeFilesErrored => ("Folder notification completed with some file errors. \nSee logs for more details.",
                    MessageBoxImage.Warning),
                DalmeLio.Models.FolderNotification.FolderNotificationRunStatus.LastRunCouldNotStart => ("Folder notification could not be started. \nSee logs for more details.",
                    MessageBoxImage.Error),
                DalmeLio.Models.FolderNotification.FolderNotificationRunStatus.LastRunInterrupted => ("Folder notification was interrupted (e.g., power outage or application closed). \nSee logs for more details.",
                    MessageBoxImage.Warning),
                _ => ("Unknown status.", MessageBoxImage.Question)
            };

            var dlg = new TextMessageDialogViewModel(message, MessageBoxButton.OK, image);
            await d.ShowDialog(dlg);
        }

        private void OnShowHistory(FolderNotificationItemVm obj)
        {
            var histDlg = new FolderNotificationHistoryDialogVm(obj).BuildUp();
            // The history dialog is wrapped as a title dialog and shown in the dialog-wide
            // overlay, not in the item's own overlay.
            Dialog.SubDialogOverlay.ShowDialog(
                DialogsUtil.AsTitleDialog(histDlg, true));
        }

        private void OnClearMissedRunsFilter()
        {
            // Setting the list to null makes Filter stop limiting by missed runs. The view is
            // refreshed before the change event so bindings see the widened list.
            FilterByMissedFolderNotifications = null;
            ItemsView.Refresh();
            RaisePropertyChanged(() => FilterByMissedFolderNotifications);
        }

        private void OnRunMissedRunFolderNotifications()
        {
            // A null list counts as empty, so nothing runs, but the button is still hidden. The
            // missed-run filter itself stays applied.
            foreach (var item in FilterByMissedFolderNotifications ?? new List<FolderNotificationItem>())
            {
                FolderNotificationService.Run(item.Id);
            }

            Dialog.RunMissedFolderNotificationsButton.Visibility = Visibility.Collapsed;
        }
    }
}
