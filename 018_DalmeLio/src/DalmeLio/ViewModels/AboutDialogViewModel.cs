using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Services;
using DalmeLio.Models.License;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;

namespace DalmeLio.ViewModels
{
    public class AboutDialogViewModel : DialogViewModel<global::Views.AboutDialog>
    {
        /// <summary>
        /// Set once in the constructor and read only to seed the first info row.
        /// </summary>
        string _Version;
        ObservableCollection<AboutInfoItemViewModel> infoItems;

        public AboutDialogViewModel()
        {
            Version = AppInfoProvider.Instance.Version;
            Loc.Current.PropertyChanged += Loc_PropertyChanged;
        }

        string Version
        {
            get => _Version;
            set => _Version = value;
        }

        /// <summary>
        /// The current year is passed as a format argument on every read.
        /// </summary>
        public string CopyRight { get => Loc.Get("copyright", DateTime.Now.Year); }

        protected override ICommand EscCommand { get => base.CloseCommand; }

        /// <summary>
        /// Each read builds a new command, which hands the bound link string to Process.Start.
        /// </summary>
        public ICommand NavigateCommand { get => new DelegateCommand<string>((link) => Process.Start(link)); }

        public ObservableCollection<AboutInfoItemViewModel> InfoItems { get => infoItems; private set => infoItems = value; }

        /// <summary>
        /// Must be set before OnLoaded, which calls it without a null check.
        /// </summary>
        public ILicensingService LicensingService { get; set; }

        protected override async System.Threading.Tasks.Task OnLoaded()
        {
            // Each load replaces the collection, so the version row is always first; the private
            // setter raises nothing, hence the explicit notification at the end.
            InfoItems = new ObservableCollection<AboutInfoItemViewModel>
            {
                new AboutInfoItemViewModel("version", "version", Version)
            };

            var info = await LicensingService.GetInfo();
            // A trial license adds a tier row and a remaining-days row, whose value is null when
            // RemainingDays is null. A full license adds its tier and holder. With no info, a
            // free-tier row appears only if IsFree is true; otherwise only the version row
            // remains.
            if (info != null)
            {
                if (info.IsTrial)
                {
                    InfoItems.Add(new AboutInfoItemViewModel("license-tier", "license-tier", Loc.Get("license.trial")));
                    InfoItems.Add(new AboutInfoItemViewModel("license-remaining-days", "license-remaining-days", info.RemainingDays?.ToString()));
                }
                else
                {
                    InfoItems.Add(new AboutInfoItemViewModel("license-tier", "license-tier", info.Tier));
                    InfoItems.Add(new AboutInfoItemViewModel("licensed-to", "licensed-to", info.LicensedTo));
                }
            }
            else if (LicensingService.IsFree())
            {
                InfoItems.Add(new AboutInfoItemViewModel("license-tier", "license-tier", Loc.Get("license.free")));
            }

            RaisePropertyChanged(() => InfoItems);
        }

        private void Loc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty property name means every property changed, so it is treated like a culture
            // change.
            if (e.PropertyName == nameof(Loc.UiCulture) || string.IsNullOrEmpty(e.PropertyName))
            {
                RaisePropertyChanged(() => CopyRight);
            }
        }

        public ICommand ItemDoubleClickCommand { get => new DelegateCommand<AboutInfoItemViewModel>(Item_DoubleClick); }

        void Item_DoubleClick(AboutInfoItemViewModel item)
        {
            // Every row except the version row is ignored, as is a null item.
            if (item?.Key != "version")
                return;

            Global.AllowDebugSettings = true;
            System.Console.Beep();
        }
    }

    /// <summary>
    /// One info row: Key identifies the row, Name is looked up from its localization key on each
    /// read, and Value is fixed at construction.
    /// </summary>
    public class AboutInfoItemViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        readonly string nameLocKey;
        string _Value;
        readonly string _Key;

        public AboutInfoItemViewModel(string key, string nameLocKey, string value)
        {
            _Key = key;
            this.nameLocKey = nameLocKey;
            Value = value;

            Loc.Current.PropertyChanged += Loc_PropertyChanged;
        }

        public string Key { get => _Key; }

        public string Name { get => Loc.Get(nameLocKey); }

        public string Value { get => _Value; private set { _Value = value; RaisePropertyChanged(() => Value); } }

        private void Loc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Loc.UiCulture) || string.IsNullOrEmpty(e.PropertyName))
            {
                RaisePropertyChanged(nameof(Name));
            }
        }
    }
}
