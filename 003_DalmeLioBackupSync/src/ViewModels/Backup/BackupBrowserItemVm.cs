/*
 * Backs the backup entry in the browser: it shows a badge with the count of active backups, offers
 * an Unpin toolbar action and creates the backup dialog. OnBuiltUp subscribes to BackupItemUpdated
 * triggers, and each trigger reloads the badge from BackupRequestsService.GetActiveCount.
 * OnBrowserClose removes that subscription. CreateDialog builds a new BackupDialogVm on each call
 * and passes it the FilterByMissedBackups list. OnBuiltUp dereferences TriggerService and
 * BackupRequestsService, so both must be set before it runs.
 */
using System;
using System.Collections.Generic;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Settings;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Services;
using DalmeLio.BackupSync.ViewModels.Backup.Dialogs;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System.Windows;
using DalmeLio.Core.Misc;
using DalmeLio.Models.Backup;
using DalmeLio.Requests.Notifications.Backup;
using DalmeLio.Requests.Services;

namespace DalmeLio.BackupSync.ViewModels.Backup
{
    public class BackupBrowserItemVm : BrowserDialogItemViewModel, IBuildUpInitialize
    {
        private BackupDialogVm _dlg;
        private IEnumerable<MenuItem> _treeViewToolbar;

        public BackupBrowserItemVm() : base("Backup")
        {
        }

        public override string Name => Loc.Get("Backup.Main.Title");

        /// <summary>
        /// The toolbar is built on first read and then cached, so every later read returns the same
        /// menu item and command. The icon is null when FlatIcon.Get finds nothing.
        /// </summary>
        public override IEnumerable<MenuItem> TreeViewToolbar => _treeViewToolbar ??=
        [
            MenuItemFactory.Create("Unpin", new DelegateCommand(OnUnpin),
                FlatIcon.Get("UnpinIcon")?.Resize(16, 16))
        ];

        /// <summary>
        /// With no ParentBrowser the item is unpinned without asking. With a browser, only a Yes
        /// answer in the overlay dialog clears the pinned flag.
        /// </summary>
        private async void OnUnpin()
        {
            if(ParentBrowser != null)
            {
                var dlg = new TextMessageDialogViewModel(Loc.Get("Browser.Home.Unpin.Message", Name), MessageBoxButton.YesNo, MessageBoxImage.Question);
                await ParentBrowser.DialogOverlay.ShowDialog(dlg);
                if(dlg.Result != MessageBoxResult.Yes)
                    return;
            }

            SettingsService.GetSettings<SettingsBrowser>().IsBackupItemPinned = false;
        }

        public BrowserViewModel ParentBrowser { get; set; }
        
        public ITriggerService TriggerService { get; set; }
        
        public IBackupRequestsService BackupRequestsService { get; set; }
        public ISettingsService SettingsService { get; set; }
        public List<BackupItem> FilterByMissedBackups { get; set; }

        public override DialogViewModel CreateDialog()
        {
            // Each call replaces _dlg with a newly built-up dialog.
            _dlg = new BackupDialogVm().BuildUp();
            _dlg.FilterByMissedBackups = FilterByMissedBackups;
            return _dlg;
        }

        protected override object GetFolderIcon() => FlatIcon.Get("BackupIconBadge");

        public override void OnBrowserClose()
        {
            // Undoes the Subscribe in OnBuiltUp, so updates stop refreshing this item's badge
            // after the browser closes.
            TriggerService.UnsubscribeFromAll(this);
            base.OnBrowserClose();
        }

        public async void OnBuiltUp()
        {
            TriggerService.Subscribe<BackupItemUpdated>(this, OnBackupItemUpdated);
            CountBadgeValue = await BackupRequestsService.GetActiveCount();
        }

        /// <summary>
        /// The notification's contents are not used; any backup update causes a full recount.
        /// </summary>
        private async void OnBackupItemUpdated(BackupItemUpdated obj)
        {
            CountBadgeValue = await BackupRequestsService.GetActiveCount();
        }
    }
}
