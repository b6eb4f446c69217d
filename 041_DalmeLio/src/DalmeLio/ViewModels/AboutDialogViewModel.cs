using App.Views;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Services;
using MediatR;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalmeLio.ViewModels;

public class AboutDialogViewModel : DialogViewModel<AboutDialogView>
{
    private string _version;
    private ObservableCollection<AboutInfoItemViewModel> _infoItems;
    /// <summary>
    /// Assigned from outside through LicensingService; OnLoaded calls it with no null check, so it
    /// must be set before the dialog loads.
    /// </summary>
    private ILicensingService _licensingService;

    public AboutDialogViewModel()
    {
        _version = AppInfoProvider.Instance.Version;
        Loc.Current.PropertyChanged += OnLocPropertyChanged;
    }

    public string CopyRight => Loc.Get("Copyright", DateTime.Now.Year);

    protected override ICommand EscCommand => CloseCommand;

    /// <summary>
    /// A new command object is built on each read of this property.
    /// </summary>
    public ICommand NavigateCommand => new DelegateCommand<string>(url =>
    {
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    });

    public ICommand OpenLicenseFileCommand => new DelegateCommand<string>(licenseFileName =>
    {
        // A licenseFileName of "MIT" resolves to LICENSE_MIT.md in the entry executable's folder.
        var licensePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
            "LICENSE_" + licenseFileName + ".md");
        if (!File.Exists(licensePath))
        {
            DialogsUtil.ShowErrorMessage(Loc.Get("LicenseFileNotFound"));
            return;
        }
        Process.Start(new ProcessStartInfo(licensePath) { UseShellExecute = true });
    });

    public ObservableCollection<AboutInfoItemViewModel> InfoItems
    {
        get => _infoItems;
        private set => _infoItems = value;
    }

    public ILicensingService LicensingService
    {
        get => _licensingService;
        set => _licensingService = value;
    }

    public ICommand ItemDoubleClickCommand => new DelegateCommand(ItemDoubleClick);

    protected override async Task OnLoaded()
    {
        // Rebuilt on each load, always starting with the Version row whose Key ItemDoubleClick
        // checks.
        InfoItems = new ObservableCollection<AboutInfoItemViewModel>
            { new AboutInfoItemViewModel("Version", "Version", _version) };

        var licenseInfo = await LicensingService.GetInfo();
        if (licenseInfo != null)
        {
            if (licenseInfo.IsTrial)
            {
                InfoItems.Add(new AboutInfoItemViewModel("Version Type", "IT_VersionType", Loc.Get("VT_Trial")));
                // RemainingDays may be null, in which case the row's value is null.
                InfoItems.Add(new AboutInfoItemViewModel("Days left", "IT_DaysLeft", licenseInfo.RemainingDays?.ToString()));
            }
            else
            {
                InfoItems.Add(new AboutInfoItemViewModel("Registered to", "IT_RegisteredTo", licenseInfo.LicensedTo));
            }
        }

        // Needed because the private setter raises no notification, so bindings learn of the new
        // collection only here, once all rows are added.
        RaisePropertyChanged(() => InfoItems);
    }

    private void OnLocPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Item" || string.IsNullOrEmpty(e.PropertyName))
        {
            RaisePropertyChanged(() => CopyRight);
        }
    }

    private async void ItemDoubleClick()
    {
        // If the selection is not an AboutInfoItemViewModel the comparison is against null and
        // nothing happens.
        if ((Dialog.ItemGrid.SelectedItem as AboutInfoItemViewModel)?.Key == "Version")
        {
            Global.AllowDebugSettings = true;
            Console.Beep();
        }
    }
}
