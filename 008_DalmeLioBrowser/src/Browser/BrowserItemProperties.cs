/*
 * Backs a details pane that shows properties for the browser's selection, or for one item pinned
 * through ShowFor. SelectedItem picks the subject: the pinned item first, then the single
 * selection, then the current folder, and nothing when several items are selected. Properties
 * rebuilds its list on every read, and as a side effect sets IsPropertiesAvailable.
 * ReloadProperties raises the change notifications right away, then for an account root fetches
 * the quota and raises them again. TriggerService and SettingsService are assigned after
 * construction, and they must be set before OnLoaded, OnClosed or any reload of an account root
 * runs.
 */
using GalaSoft.MvvmLight;
using NeatView.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using NeatView.ViewModels;
using DalmeLio.Core.Localization;
using System.Windows;
using DalmeLio.Core.Models.Notifications;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.Browser.Settings;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Models;
using DalmeLio.Core.Models;
using System.Runtime.CompilerServices;
using DalmeLio.Core.Misc;

namespace DalmeLio.Browser.Browser
{
    public class BrowserItemProperties : ViewModelBase
    {
        private readonly BrowserViewModel _browser;
        private bool _isVisible;
        /// <summary>
        /// Item pinned by ShowFor. While it is non-null it overrides the selection and turns off
        /// multi-selection mode. Refresh clears it.
        /// </summary>
        private BrowserItemViewModel _item;
        private ITriggerService _triggerService;
        private ISettingsService _settingsService;
        /// <summary>
        /// Written only by the Properties getter. The setter raises no notification, so
        /// RefreshPropertiesOnly announces it after Properties.
        /// </summary>
        private bool _isPropertiesAvailable;

        public BrowserItemProperties(BrowserViewModel browser)
        {
            _browser = browser;
        }

        /// <summary>
        /// Used unchecked by OnLoaded, OnClosed and ReloadProperties, so it must be assigned before
        /// any of them runs.
        /// </summary>
        public ITriggerService TriggerService
        {
            get => _triggerService;
            set => _triggerService = value;
        }


        /// <summary>
        /// IsVisible tolerates null here, but OnLoaded and ToggleShowHiddenFilesCommand do not.
        /// </summary>
        public ISettingsService SettingsService

        {
            get => _settingsService;
            set => _settingsService = value;
        }

        /// <summary>
        /// A new command is built on each read. Setting IsVisible first also saves ShowDetailsPane,
        /// and Refresh drops any pinned item so the pane follows the selection again.
        /// </summary>
        public ICommand ShowPropertiesCommand => new DelegateCommand(() =>
        {
            IsVisible = true;
            Refresh();
        });

        /// <summary>
        /// Shows or hides the local computer's hidden entries in the browser and reloads the current folder.
        /// </summary>
        public ICommand ToggleShowHiddenFilesCommand => new DelegateCommand(() =>
        {
            var settings = SettingsService.GetSettings<SettingsBrowser>();
            settings.ShowHiddenFiles = !settings.ShowHiddenFiles;
            _browser.Navigation.Refresh();
        });

        #region Properties

        public BrowserItemViewModel SelectedItem
        {
            // Example: with no pinned item and three selected items this returns null. With one
            // selected item it returns that item. With none selected it falls back to the current
            // folder.
            get
            {
                if (_item != null)
                    return _item;

                return
                    IsMultipleItemsSelected ?
                    null
                    :
                    _browser.Selection.Item
                    ??
                    CurrentFolder;
            }
        }

        public bool IsShowingOtherItem => _item != null;

        public List<BrowserItemViewModel> SelectedItems => _browser.Selection.Items;

        public BrowserItemViewModel CurrentFolder => _browser.Content.CurrentFolder;

        public int SelectedItemsCount => SelectedItems.Count;

        /// <summary>
        /// A pinned item always counts as a single subject. Selections of zero or one item are not
        /// multiple.
        /// </summary>
        public bool IsMultipleItemsSelected => _item == null && SelectedItems.Count > 1;

        public bool IsPropertiesAvailable
        {
            get => _isPropertiesAvailable;
            private set => _isPropertiesAvailable = value;
        }

        public bool IsPasswordStorageSelected
        {
            // True only for a single account root whose account is a PasswordAuthAccountBase.
            get
            {
                if (IsStorageSelected)
                    return SelectedItem?.Account
                        is PasswordAuthAccountBase;

                return false;
            }
        }

        public bool IsStorageSelected
        {
            get
            {
                return IsMultipleItemsSelected == false &&
                    SelectedItem?.Type == StorageEntryType.AccountRoot;
            }
        }

        public ICommand ClearCacheCommand => new DelegateCommand(async () =>
        {
            // Does nothing unless the subject has an account. The cache is reset only after the
            // user answers Yes in the overlay dialog.
            if (SelectedItem?.Account is AccountBase account)
            {
                try
                {
                    TextMessageDialogViewModel deleteDialog =
                        new TextMessageDialogViewModel(
                            Loc.Get("Browser", "ConfirmClearCacheMessage"),
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question);
                    await _browser.DialogOverlay.ShowDialog(deleteDialog, false);

                    if (deleteDialog.Result == MessageBoxResult.Yes)
                        account.Cache.ResetCache();
                }
                catch (Exception e)
                {
                    // A failure in the dialog or in the reset shows an error dialog instead. It is
                    // started without being awaited.
                    _ = _browser?.DialogOverlay.ShowDialog(
                        NeatView.Misc.DialogsUtil.Error(null,
                        Loc.Get("Notifications", "CacheClearIssue"),
                        Loc.Get("Browser", "CacheClear")));
                }
            }
        });

        public bool IsVisible
        {
            get => _isVisible;
            // Every assignment saves ShowDetailsPane when settings are available and raises the
            // change, even if the value is unchanged.
            set
            {
                _isVisible = value;

                if (SettingsService != null)
                    SettingsService.GetSettings<SettingsBrowser>().ShowDetailsPane = value;

                RaisePropertyChanged(() => IsVisible);
            }
        }
        public List<DisplayProperty> Properties
        {
            get
            {
                // Null when there is no subject, or when a multi-selection includes an account
                // root. Either case, or an empty list, leaves IsPropertiesAvailable false.
                List<DisplayProperty> properties = null;

                if (IsMultipleItemsSelected)
                    properties = PropertiesForMultiple();
                else if (SelectedItem != null)
                    properties = PropertiesForItem(SelectedItem);


                if (properties == null || properties.Count == 0)
                    IsPropertiesAvailable = false;
                else
                    IsPropertiesAvailable = true;

                return properties;
            }
        }

        #endregion

        #region Methods

        public void OnLoaded()
        {
            // Other selection modes neither subscribe nor restore visibility. Restoring goes
            // through the IsVisible setter, so it writes the same value back to settings.
            if (_browser.ItemSelectionMode != ItemSelectionMode.Normal)
                return;

            TriggerService.Subscribe<AccountDynamicPropsUpdatedNotification>(this,
                OnAccountPropsUpdate);

            IsVisible = SettingsService.GetSettings<SettingsBrowser>().ShowDetailsPane;
        }

        private void OnAccountPropsUpdate(AccountDynamicPropsUpdatedNotification _)
        {
            // Only re-raises notifications for account data already loaded. It does not fetch the
            // quota again.
            if (IsVisible == false || IsStorageSelected == false)
                return;

            RefreshPropertiesOnly();
        }

        /// <summary>
        /// Runs whatever the selection mode was, so TriggerService must be set even when OnLoaded
        /// returned early.
        /// </summary>
        public void OnClosed()
        {
            TriggerService.UnsubscribeFromAll(this);
        }

        public void Refresh()
        {
            _item = null;
            ReloadProperties();
        }

        public void ShowFor(BrowserItemViewModel item)
        {
            // Pins the item and opens the pane, which stays on this item until Refresh is called.
            _item = item;
            IsVisible = true;
            ReloadProperties();
        }

        /// <summary>
        /// Raises notifications at once with the cached data. For an account root it then awaits
        /// the quota, stores it on the account, pushes FreeSpaceUpdated and raises the
        /// notifications again. The account is captured before the awaits, so a selection change in
        /// the meantime does not redirect the update. Any failure is swallowed and the previous
        /// quota stays on display.
        /// </summary>
        private async void ReloadProperties()
        {
            RefreshPropertiesOnly();

            if (SelectedItem != null && SelectedItem.Type == StorageEntryType.AccountRoot
                && SelectedItem.Account != null)
            {
                var acc = SelectedItem.Account;

                try
                {
                    StorageQuota quota = await ConnectionManagerProvider.GetConnectionManager(acc).
                        GetQuota(ApiProvider.GetApi(acc).GetRootFolder());
                    acc.Quota = quota;
                    await TriggerService.Push(new FreeSpaceUpdated()
                    {
                        Quota = quota,
                        AccountId = acc.ID
                    });

                    // The second round of notifications goes through GuiUtils.Invoke, because the
                    // awaited quota call has finished by this point.
                    GuiUtils.Invoke(RefreshPropertiesOnly, true);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Account roots cannot be combined with other items, so any of them in the selection
        /// yields null. Otherwise there is one Size row: for example, items of 1024 and 2048 bytes
        /// give a formatted 3072.
        /// </summary>
        private List<DisplayProperty> PropertiesForMultiple()
        {
            var items = SelectedItems;

            if (items.Any(p => p.Type == StorageEntryType.AccountRoot))
                return null;

            return new List<DisplayProperty>()
            {
                new DisplayProperty(Loc.Get("Browser", "Size"), CommonHelper.FormatSize(items.Sum(p => p.Size)))
            };
        }

        private List<DisplayProperty> PropertiesForItem(BrowserItemViewModel item)
        {
            List<DisplayProperty> properties = new List<DisplayProperty>();

            // A size of -1 adds no Size row. Otherwise the raw byte count is attached too, e.g.
            // 2048 becomes "2048 bytes".
            if (item.Size != -1)
            {
                properties.Add(new DisplayProperty(Loc.Get("Browser", "Size"), CommonHelper.FormatSize(item.Size),
                    $"{item.Size} bytes"));
            }

            if (item.Model.LastModification.HasValue)
                properties.Add(new DisplayProperty(Loc.Get("Browser", "Modification"),
                        CommonHelper.FormatDate(item.Model.LastModification.Value), item.Model.LastModification.Value));

            if (item.Model.CreatedTime.HasValue)
                properties.Add(new DisplayProperty(Loc.Get("DalmeLio.Browser", "Created"),
                        CommonHelper.FormatDate(item.Model.CreatedTime.Value), item.Model.CreatedTime.Value));


            if (item.Type == StorageEntryType.AccountRoot)
            {
                // Free, Used and Total appear only when the quota is known and limited. An
                // unlimited account, or one whose quota has not loaded yet, shows none of these
                // rows.
                if (item.Account?.Quota != null &&
                    item.Account.Quota.IsUnlimited == false)
                {
                    properties.Add(new DisplayProperty(Loc.Get("Browser", "Free"),
                        CommonHelper.FormatSize(item.Account.Quota.FreeSpace)
                    ));

                    string usedSpace = "-";

                    if (item.Account.Quota != null)
                        usedSpace = CommonHelper.FormatSize(item.Account.Quota.UsedSpace);

                    properties.Add(new DisplayProperty(Loc.Get("DalmeLio.Browser", "Used"),
                        usedSpace
                    ));


                    string totalSpace = "-";

                    if (item.Account.Quota != null && item.Account.Quota.IsUnlimited == false)
                        totalSpace = CommonHelper.FormatSize(item.Account.Quota.TotalSpace);

                    properties.Add(new DisplayProperty(Loc.Get("Browser", "Total"),
                        totalSpace
                    ));
                }
            }

            // Provider properties and the account's dynamic key/value pairs come after the
            // built-in rows. If anything throws, the rows built so far are still returned.
            try
            {
                var providerProperties = item.GetProperties();

                if (providerProperties != null)
                    properties.AddRange(providerProperties);

                if (item.Type == StorageEntryType.AccountRoot)
                {
                    if (item.Account?.DynamicProps != null)
                    {
                        foreach (var keyValue in item.Account.DynamicProps)
                        {
                            properties.Add(new DisplayProperty(keyValue.Key, keyValue.Value));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // never throw
            }

            return properties;
        }

        /// <summary>
        /// Properties is raised before IsPropertiesAvailable, so a binding that re-reads Properties
        /// updates the flag before the flag's own notification goes out.
        /// </summary>
        private void RefreshPropertiesOnly()
        {
            RaisePropertyChanged(() => SelectedItem);
            RaisePropertyChanged(() => IsShowingOtherItem);
            RaisePropertyChanged(() => Properties);
            RaisePropertyChanged(() => CurrentFolder);
            RaisePropertyChanged(() => IsMultipleItemsSelected);
            RaisePropertyChanged(() => SelectedItemsCount);
            RaisePropertyChanged(() => IsPropertiesAvailable);
            RaisePropertyChanged(() => IsStorageSelected);
            RaisePropertyChanged(() => IsPasswordStorageSelected);
        }

        #endregion
    }
}
