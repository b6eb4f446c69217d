/*
 * Dialog view model for a list of local application entries kept in settings. On load it wraps
 * each stored entry in a row view model, and its commands add an entry from a file picker, remove
 * one, or edit a row's notification paths through a nested selection dialog. Each add or remove
 * goes to the settings object first and then to the observable list, with HasAnyItems raised so
 * the view can switch its empty state. SettingService has to be set before OnLoaded, since
 * Settings reads through it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using App.Views;
using DalmeLio.Core.Base;
using DalmeLio.Core.Extensions;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Settings;
using GalaSoft.MvvmLight.Command;
using Microsoft.Extensions.Logging;
using NeatView.Misc;
using NeatView.ViewModels;

internal sealed class LocalAppsDialogViewModel : DialogViewModel<LocalAppsDialogView>
{
    private ObservableCollection<LocalAppViewModel> items;
    private SettingsLocalApps settings;

    public override string Title => Loc.Get("NotificationsTitle");

    public bool HasAnyItems => Items?.Any() == true;

    public ObservableCollection<LocalAppViewModel> Items
    {
        get => items;
        private set
        {
            if (Equals(value, items)) return;
            items = value;
            RaisePropertyChanged(nameof(Items));
            RaisePropertyChanged(nameof(HasAnyItems));
        }
    }

    /// <summary>
    /// Loaded on first access and then reused, so every command edits the same settings instance.
    /// </summary>
    public SettingsLocalApps Settings => settings ?? (settings = SettingService.GetSettings<SettingsLocalApps>());
    /// <summary>
    /// Each read of these properties builds a new command object.
    /// </summary>
    public ICommand RemoveEmailCommand => new DelegateCommand<LocalAppViewModel>(RemoveMail);
    public ICommand EditNotificationsCommand => new DelegateCommand<LocalAppViewModel>(EditNotifications);
    public ICommand AddNewItemCommand => new DelegateCommand(AddNewItem);

    public ILogger<LocalAppsDialogViewModel> Logger { get; set; }
    public ISettingsService SettingService { get; set; }

    protected override Task OnLoaded()
    {
        Items = new ObservableCollection<LocalAppViewModel>(Settings.LocalApps.Select(Map));
        return base.OnLoaded();
    }

    private void RemoveMail(LocalAppViewModel item)
    {
        Settings.RemoveApp(item.Model);
        Items.Remove(item);
        // Removing from the collection does not raise HasAnyItems by itself, so it is raised here.
        RaisePropertyChanged(() => HasAnyItems);
    }

    private async void EditNotifications(LocalAppViewModel item)
    {
        var vm = ContainerExtensions.BuildUp(new ItemSelectionDialogViewModel(item.Notifications), false);
        var dlg = new TitledDialogViewModel(vm, false);
        await Dialog.Overlay.ShowDialog(dlg);
        if (dlg.DialogResult)
        {
            // The selection is kept only when the dialog closed with a positive result; otherwise
            // the row keeps its old notifications.
            item.Notifications = vm.GetSelectedPaths();
        }
    }

    private async void AddNewItem()
    {
        try
        {
            var openFile = new OpenFileDialog();
            openFile.Filter = $"{Loc.Get("DefaultMailTitle")}|*.exe;*.bat;*.cmd";
            openFile.ShowDialog();
            // A cancelled picker leaves FileName empty, so nothing is added.
            if (!string.IsNullOrEmpty(openFile.FileName))
            {
                var item = new LocalAppEntry { Path = openFile.FileName };
                Settings.AddApp(item);
                Items.Add(new LocalAppViewModel(Settings, item));
                RaisePropertyChanged(() => HasAnyItems);
            }
        }
        catch (Exception ex)
        {
            await Dialog.Overlay.ShowDialog(new TextMessageDialogViewModel($"{Loc.Get("OpenMailErrorTitle")}:{ex.Message}", MessageBoxButton.OK, MessageBoxImage.Hand));
            Logger.LogError(ex, Loc.Get("OpenMailErrorTitle"));
        }
    }

    private LocalAppViewModel Map(LocalAppEntry item)
    {
        return new LocalAppViewModel(Settings, item);
    }
}
