/*
 * Backs the share settings page: an auto-shorten flag and a quick share storage account. Both are
 * read from and written to a SettingsShare object that is fetched lazily from the settings
 * service. On load, the stored account id is turned into an account view model for display. The
 * select command opens a storage picker and stores the chosen account's id and view model.
 */
using DalmeLio.Core.Services;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Services;
using DalmeLio.Views.Settings;
using GalaSoft.MvvmLight;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.ViewModels.Settings
{
    public class ShareSettingsPageViewModel : DialogViewModel<ShareSettingsPageView>
    {
        /// <summary>
        /// Filled on the first read of Settings; the setters below write straight into this object.
        /// </summary>
        private SettingsShare _settings;
        private StorageAccountViewModel _quickShareStorage;

        public ShareSettingsPageViewModel()
        {
        }

        /// <summary>
        /// Must be set before Settings is first read, because that getter calls it without a null
        /// check.
        /// </summary>
        public ISettingsService SettingsService { get; set; }

        public ILicensingService LicensingService { get; set; }

        public override string Title
        { 
            get { return Loc.Current["SettingsPageShare_Content"]; }
        }

        public ICommand SelectStorageCommand
        {
            // A new command instance is created on each read of this property.
            get { return new DelegateCommand(SelectStorageAsync); }
        }

        public SettingsShare Settings
        {
            get
            {
                if (_settings != null)
                    return _settings;

                _settings = SettingsService.GetSettings<SettingsShare>();
                return _settings;
            }
        }

        public bool AutoShorten
        {
            get { return Settings.AutoShorten; }
            set
            {
                Settings.AutoShorten = value;
                RaisePropertyChanged(() => AutoShorten);
            }
        }

        /// <summary>
        /// Only this id is stored in the settings; QuickShareStorage holds the matching view model,
        /// and OnLoaded and SelectStorageAsync keep the two in step.
        /// </summary>
        public int? QuickShareStorageId
        {
            get { return Settings.QuickShareStorageId; }
            set
            {
                Settings.QuickShareStorageId = value;

                RaisePropertyChanged(() => QuickShareStorageId);
            }
        }

        public StorageAccountViewModel QuickShareStorage
        {
            get { return _quickShareStorage; }
            set
            {
                // Assigning the same account again raises no change notification.
                if (Equals(value, _quickShareStorage)) return;
                _quickShareStorage = value;
                RaisePropertyChanged();
            }
        }

        protected override Task OnLoaded()
        {
            if (QuickShareStorageId.HasValue)
            {
                var storage = AccountsProvider.Instance.Accounts.FirstOrDefault(a => a.ID == QuickShareStorageId);

                // If no account has the stored id, QuickShareStorage stays unset while the id
                // itself is kept.
                if (storage != null)
                {
                    QuickShareStorage = new StorageAccountViewModel(storage);
                }
            }

            return base.OnLoaded();
        }

        private async void SelectStorageAsync()
        {
            // Only FTP hosting accounts are offered: quick share uploads to one of them (025 QuickShareDialogViewModel).
            var model = new SelectStorageDialogViewModel(a => a.AccountType == ServiceAccountType.Ftp).BuildUp();
            await Dialog.Overlay.ShowDialog(new TitledDialogViewModel(model));

            // If the dialog closes without a result, both the id and the shown account stay as
            // they were.
            if (model.DialogResult)
            {
                QuickShareStorageId = model.SelectedItem.Id;
                QuickShareStorage = model.SelectedItem;
            }
        }
    }
}
