/*
 * Lists the locally registered applications from the SettingsLocalApps settings as
 * LocalAppViewModel rows and lets the user add them, remove them and edit their notifications.
 * OnLoaded builds Items from the stored entries. Add and Remove change the settings object first
 * and the bound collection second, so the two stay in step. SettingService must be set before
 * Settings is first read. Items is only assigned in OnLoaded, so the commands expect the page to
 * have loaded.
 */
using NeatView.Misc;
using System;
using NeatView.ViewModels;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Localization;
using DalmeLio.ViewModels.Settings.Dialogs.EditNotifications;
using DalmeLio.Core.Models.Settings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Views;

namespace DalmeLio.ViewModels.Settings.LocalApps;

internal sealed class LocalAppsSettingsVm : DialogViewModel<LocalAppsSettingsView>
{
    private ObservableCollection<LocalAppViewModel> _items;
    public override string Title => Loc.Get("Settings_LocalApps_Title");

    /// <summary>
    /// False both before OnLoaded, while Items is still null, and when the list is empty.
    /// </summary>
    public bool HasAnyItems => Items?.Any() == true;

    public ObservableCollection<LocalAppViewModel> Items
    {
        get => _items;
        private set
        {
            if (Equals(value, _items))
            {
                return;
            }

            _items = value;

            RaisePropertyChanged(nameof(Items));
            RaisePropertyChanged(nameof(HasAnyItems));
        }
    }

    private SettingsLocalApps _settings;
    
    /// <summary>
    /// Fetched on first read and cached, so every later read and every edit goes to the same
    /// settings object.
    /// </summary>
    public SettingsLocalApps Settings => _settings ??= SettingService.GetSettings<SettingsLocalApps>();

    /// <summary>
    /// Each read of a command property builds a new command around the same handler.
    /// </summary>
    public ICommand RemoveEmailCommand => new DelegateCommand<LocalAppViewModel>(Remove);
    public ICommand EditNotificationsCommand => new DelegateCommand<LocalAppViewModel>(EditNotifications);
    public ICommand AddNewItemCommand => new DelegateCommand(Add);

    public ILogger<LocalAppsSettingsVm> Logger { get; set; }
    public ISettingsService SettingService { get; set; }

    public LocalAppsSettingsVm()
    {
        
    }

    protected override Task OnLoaded()
    {
        Items = new ObservableCollection<LocalAppViewModel>(Settings.LocalApps.Select(Map));
        return base.OnLoaded();
    }

    private async void EditNotifications(LocalAppViewModel app)
    {
        // The dialog starts from the app's current notification names. They are replaced only when
        // the dialog closes with a positive result, so cancelling leaves them unchanged.
        var vm = ContainerExtensions.BuildUp(new EditNotificationsDialogViewModel(app.Notifications));
        var wrapped = new TitledDialogViewModel(vm);
        await Dialog.Overlay.ShowDialog(wrapped);
        
        if (wrapped.DialogResult)
        {
            app.Notifications = vm.GetSelectedNames();
        }
    }

    private void Remove(LocalAppViewModel app)
    {
        Settings.RemoveApp(app.Model);
        Items.Remove(app);
        // Raised by hand because removing from the collection does not replace Items, so the Items
        // setter never runs here.
        RaisePropertyChanged(() => HasAnyItems);
    }

    private async void Add()
    {
        try
        {
            var dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Filter = "Application (*.exe)|*.exe|All files (*.*)|*.*";
            // The dialog's return value is not checked. An empty FileName is what marks a
            // cancelled selection below.
            dlg.ShowDialog();

            if (!string.IsNullOrEmpty(dlg.FileName))
            {
                var item = new LocalAppEntry { Path = dlg.FileName };
                Settings.AddApp(item);
                Items.Add(new LocalAppViewModel(Settings, item));
                RaisePropertyChanged(() => HasAnyItems);
            }
        } 
        catch (Exception ex)
        {
            // Any failure while picking or storing the file is first shown to the user and then
            // logged.
            await Dialog.Overlay.ShowDialog(new TextMessageDialogViewModel($"Error: {ex.Message}", MessageBoxButton.OK, MessageBoxImage.Error));
            Logger.LogError(ex, "Error");
        }
    }

    private LocalAppViewModel Map(LocalAppEntry entry) => new LocalAppViewModel(Settings, entry);
}
