/*
 * Lists webhook entries from a SettingsWebhooks object and lets the user add entries, remove them
 * and edit their notifications. The settings object is fetched once from SettingService and
 * cached, and each entry is wrapped in a view model that holds both that object and the entry's
 * model. Adding and removing update the settings first and the Items collection second.
 * SettingService must be set before the page loads.
 */
#nullable disable
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Dialogs;
using DalmeLio.ViewModels.Settings.Dialogs.EditNotifications;
using NeatView.Misc;
using NeatView.ViewModels;
using Views;
// the entry view model of this page is 041's WebhookEditViewModel (same constructor and members)
using WebhookEntryViewModel = App.Views.WebhookEditViewModel;

namespace DalmeLio.ViewModels.Settings.Webhooks;

internal sealed class WebhooksSettingsVm : DialogViewModel<WebhooksSettingsView> {
    private SettingsWebhooks _settings;
    private ObservableCollection<WebhookEntryViewModel> _items;

    public WebhooksSettingsVm() {
    }

    public override string Title => "Title";

    /// <summary>
    /// Null-safe, so bindings read false before OnLoaded fills Items.
    /// </summary>
    public bool HasAnyItems => Items?.Any() == true;

    public ObservableCollection<WebhookEntryViewModel> Items {
        get => _items;
        private set {
            // Assigning the same instance does nothing. A new collection raises both Items and
            // HasAnyItems.
            if (Equals(value, _items)) {
                return;
            }

            _items = value;
            RaisePropertyChanged(nameof(Items));
            RaisePropertyChanged(nameof(HasAnyItems));
        }
    }

    public ICommand RemoveEmailCommand => new DelegateCommand<WebhookEntryViewModel>(RemoveEmail);

    public ICommand EditNotificationsCommand => new DelegateCommand<WebhookEntryViewModel>(EditNotifications);

    public ICommand AddNewItemCommand => new DelegateCommand(AddNewItem);

    public ISettingsService SettingService { get; set; }

    private SettingsWebhooks GetSettings() {
        // The first call asks SettingService and caches the result in _settings. Later calls,
        // including the one ToVm makes for each entry, reuse that object, so all entry view models
        // share it.
        return _settings ??= SettingService.GetSettings<SettingsWebhooks>();
    }

    protected override Task OnLoaded() {
        try {
            Items = new ObservableCollection<WebhookEntryViewModel>(GetSettings().Webhooks.Select(ToVm));
        }
        catch (Exception e) {
            // The failure is written to the console and rethrown, so base.OnLoaded is not reached.
            Console.WriteLine(e);
            throw;
        }

        return base.OnLoaded();
    }

    private void RemoveEmail(WebhookEntryViewModel item) {
        GetSettings().RemoveEntry(item.Model);
        Items.Remove(item);

        // Items only notifies when the whole collection is replaced, not when its contents change,
        // so HasAnyItems is raised by hand here and in AddNewItem.
        RaisePropertyChanged(() => HasAnyItems);
    }

    private async void EditNotifications(WebhookEntryViewModel item) {
        var editEmail = new EditNotificationsDialogViewModel(item.Notifications).BuildUp();
        var dialog = new TitledDialogViewModel(editEmail);

        // The entry's notifications change only when the sub-dialog closes with a positive result.
        // Cancelling leaves them as they were.
        await Dialog.SubDialog.ShowDialog(dialog);
        if (dialog.DialogResult) {
            item.Notifications = editEmail.GetSelectedNames();
        }
    }

    private void AddNewItem() {
        var model = new WebhookEntry();
        GetSettings().AddEntry(model);
        Items.Add(new WebhookEntryViewModel(GetSettings(), model));

        RaisePropertyChanged(() => HasAnyItems);
    }


    private WebhookEntryViewModel ToVm(WebhookEntry webhookEntry) {
        return new WebhookEntryViewModel(GetSettings(), webhookEntry);
    }
}
