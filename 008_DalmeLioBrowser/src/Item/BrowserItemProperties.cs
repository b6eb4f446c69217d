/*
 * Supplies the properties panel with facts about the browser's current selection and folder, all
 * read live from the BrowserViewModel. The Properties getter builds the list on each read: one
 * summed size for a multi-selection, or size, dates and account quota for a single item. The same
 * getter also sets IsPropertiesAvailable. Refresh sends change notifications for every bound
 * member. For an account item it then refreshes the quota on a background task and notifies again
 * on the GUI thread.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Models;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Resources;
using GalaSoft.MvvmLight;
using NeatView.Misc;

namespace DalmeLio.Browser.Item
{
    public class BrowserItemProperties : ViewModelBase
    {
        private readonly BrowserViewModel _browser;
        private bool _isVisible;
        private bool _isPropertiesAvailable;

        public BrowserItemProperties(BrowserViewModel browser)
        {
            _browser = browser;
        }

        public BrowserItemViewModel SelectedItem => _browser.Selection.Item;

        public List<BrowserItemViewModel> SelectedItems => _browser.Selection.Items;

        public BrowserItemViewModel CurrentFolder => _browser.Content.CurrentFolder;

        public int SelectedItemsCount => SelectedItems.Count;

        public bool IsMultipleItemsSelected => SelectedItems.Count > 1;

        /// <summary>
        /// The setter raises no notification; the value changes only as a side effect of reading
        /// Properties, and Raise announces it afterwards.
        /// </summary>
        public bool IsPropertiesAvailable
        {
            get => _isPropertiesAvailable;
            private set => _isPropertiesAvailable = value;
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        /// <summary>
        /// Returns null when nothing is selected or when a multi-selection holds an item of unknown
        /// size; an empty or null result clears IsPropertiesAvailable.
        /// </summary>
        public List<DisplayProperty> Properties
        {
            get
            {
                List<DisplayProperty> properties = null;
                if (IsMultipleItemsSelected)
                {
                    properties = GetMultipleItemProperties();
                }
                else if (SelectedItem != null)
                {
                    properties = GetSingleItemProperties(SelectedItem);
                }

                if (properties == null || properties.Count == 0)
                {
                    IsPropertiesAvailable = false;
                }
                else
                {
                    IsPropertiesAvailable = true;
                }

                return properties;
            }
        }

        /// <summary>
        /// A new command object is created on every read of this property.
        /// </summary>
        public ICommand ShowPropertiesCommand
        {
            get
            {
                return new DelegateCommand(OnShowProperties, null);
            }
        }

        /// <summary>
        /// Notifies once with the data already on hand so the panel updates at once; for accounts a
        /// second notification follows when the quota refresh task ends.
        /// </summary>
        public void Refresh()
        {
            Raise();
            if (SelectedItem != null && SelectedItem.Type == StorageEntryType.Account)
            {
                System.Threading.Tasks.Task.Run(GetFromServer)
                    .ContinueWith(OnGotFromServer);
            }
        }

        /// <summary>
        /// A size of -1 marks an unknown size; one such item makes the total meaningless, so null
        /// is returned. Sizes 100 and 200 give a single Size entry formatted from 300.
        /// </summary>
        private List<DisplayProperty> GetMultipleItemProperties()
        {
            var items = SelectedItems;
            if (items.Any(item => item.Size == -1))
            {
                return null;
            }

            DisplayProperty size = new DisplayProperty(Language.Size, CommonHelper.FormatSize(items.Sum(item => item.Size)));
            return new List<DisplayProperty>{size};
        }

        /// <summary>
        /// Each entry is added only when its value is known, so the list can be empty, for example
        /// for an item with unknown size and no dates.
        /// </summary>
        private List<DisplayProperty> GetSingleItemProperties(BrowserItemViewModel item)
        {
            List<DisplayProperty> properties = new List<DisplayProperty>();

            if (item.Size != -1)
            {
                properties.Add(new DisplayProperty(Language.Size, CommonHelper.FormatSize(item.Size)));
            }

            if (item.Model.LastModification != null)
            {
                properties.Add(new DisplayProperty(Language.ModifiedDate, CommonHelper.FormatDate((System.DateTime)item.Model.LastModification)));
            }

            if (item.Model.CreatedTime != null)
            {
                properties.Add(new DisplayProperty(Language.CreatedDate, CommonHelper.FormatDate((System.DateTime)item.Model.CreatedTime)));
            }

            if (item.Type == StorageEntryType.Account)
            {
                // Used shows NotAvailable when there is no quota or it is unlimited; Total shows
                // Unlimited for an unlimited quota and NotAvailable when there is none.
                string used = Language.NotAvailable;
                if (item.Account.Quota != null && !item.Account.Quota.IsUnlimited)
                {
                    used = CommonHelper.FormatSize(item.Account.Quota.UsedSpace);
                }

                properties.Add(new DisplayProperty(Language.Used, used));

                string full = Language.NotAvailable;
                if (item.Account.Quota != null && !item.Account.Quota.IsUnlimited)
                {
                    full = CommonHelper.FormatSize(item.Account.Quota.TotalSpace);
                }
                else if (item.Account.Quota != null && item.Account.Quota.IsUnlimited)
                {
                    full = Language.Unlimited;
                }

                properties.Add(new DisplayProperty(Language.Total, full));
            }


            return properties;
        }

        /// <summary>
        /// Toggles the panel, and only recomputes when it becomes visible, so a hidden panel costs
        /// nothing.
        /// </summary>
        private void OnShowProperties()
        {
            IsVisible = !IsVisible;
            if (IsVisible)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Properties is raised before IsPropertiesAvailable because the flag is only updated when
        /// the Properties getter runs.
        /// </summary>
        private void Raise()
        {
            RaisePropertyChanged(() => SelectedItem);
            RaisePropertyChanged(() => Properties);
            RaisePropertyChanged(() => CurrentFolder);
            RaisePropertyChanged(() => IsMultipleItemsSelected);
            RaisePropertyChanged(() => SelectedItemsCount);
            RaisePropertyChanged(() => IsPropertiesAvailable);
        }

        private void GetFromServer()
        {
            // Runs on a thread-pool thread and reads SelectedItem when the task starts, not when
            // Refresh was called.
            ConnectionManagerProvider.GetConnectionManager(SelectedItem.Account).RefreshQuota();
        }

        private void OnGotFromServer(System.Threading.Tasks.Task task)
        {
            // ContinueWith without options runs whether the task succeeded or faulted; the
            // notifications are marshalled to the GUI thread.
            GuiUtils.Invoke(Raise);
        }
    }
}
