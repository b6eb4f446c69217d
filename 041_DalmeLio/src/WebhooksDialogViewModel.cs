/*
 * Backs the webhooks dialog. On load it wraps each stored webhook entry in an edit view model, and
 * its commands add, remove and edit entries. Each change is made to the settings object first and
 * then mirrored in Items. HasAnyItems is announced again by hand, because adding to or removing
 * from the collection does not go through the Items setter. The settings object is fetched once
 * from SettingService, which must be assigned before loading.
 */
using System;
using System.Linq;
using App.Views;
using DalmeLio.Core.Models.Settings;
using LiteDB;
using NeatView.Controls;
using NeatView.ViewModels;

internal sealed class WebhooksDialogViewModel : DialogViewModel<WebhooksDialogView>
{
	private SettingsWebhooks settings;
	private System.Collections.ObjectModel.ObservableCollection<WebhookEditViewModel> items;
	private DalmeLio.Core.Base.ISettingsService settingService;
    public WebhooksDialogViewModel() { }
    public override string Title => "Notifications";
    public bool HasAnyItems => Items?.Any() == true;
    public System.Collections.ObjectModel.ObservableCollection<WebhookEditViewModel> Items { get => items; private set
        {
            if (Equals(value, items))
            {
                return;
            }
            items = value;
            this.RaisePropertyChanged("Items");
            this.RaisePropertyChanged("HasAnyItems");
        } }
    /// <summary>
    /// Each read of these properties builds a new command object.
    /// </summary>
    public System.Windows.Input.ICommand RemoveEmailCommand => new NeatView.Misc.DelegateCommand<WebhookEditViewModel>(RemoveItem);
    public System.Windows.Input.ICommand EditNotificationsCommand => new NeatView.Misc.DelegateCommand<WebhookEditViewModel>(EditNotifications);
    public System.Windows.Input.ICommand AddNewItemCommand => new NeatView.Misc.DelegateCommand(AddNewItem);
    public DalmeLio.Core.Base.ISettingsService SettingService { get => settingService; set => settingService = value; }

    /// <summary>
    /// The ??= operator keeps the first result, so every item and command works on one shared
    /// settings object.
    /// </summary>
    private SettingsWebhooks GetWebhookSettings() => settings ??= SettingService.GetSettings<SettingsWebhooks>();

    protected override System.Threading.Tasks.Task OnLoaded()
    {
		try
		{
            Items = new System.Collections.ObjectModel.ObservableCollection<WebhookEditViewModel>(GetWebhookSettings().Webhooks.Select(CreateItem));
        }
		catch (Exception e)
		{
			Console.WriteLine(e);
			// The exception is written to the console and rethrown, so base loading does not run
			// after a failure.
			throw;
		}

        return base.OnLoaded();
    }

    private void RemoveItem(WebhookEditViewModel model)
    {
        var s = GetWebhookSettings();

        s.RemoveEntry(model.Model);

        Items.Remove(model);

        RaisePropertyChanged<bool>(() => HasAnyItems);
    }

    private async void EditNotifications(WebhookEditViewModel model)
    {
        var uiScan = DalmeLio.Core.Misc.ContainerExtensions.BuildUp(new ItemSelectionDialogViewModel(model.Notifications));
        var dialog = new NeatView.ViewModels.TitledDialogViewModel(uiScan);
        await Dialog.dialogOverlay.ShowDialog(dialog);

        // The selection is copied back only when the dialog was confirmed. Cancelling leaves the
        // item's notifications unchanged.
        if (dialog.DialogResult)
        {
            model.Notifications = uiScan.GetSelectedPaths();
        }
    }

    private void AddNewItem()
    {
        // A new entry starts with default values and is added to settings before its view model is
        // created, so the two stay in step.
        var e = new DalmeLio.Core.Misc.WebhookEntry { };

        GetWebhookSettings().AddEntry(e);

        Items.Add(new WebhookEditViewModel(GetWebhookSettings(), e));

        RaisePropertyChanged<bool>(() => HasAnyItems);
    }

    private WebhookEditViewModel CreateItem(DalmeLio.Core.Misc.WebhookEntry e) => new WebhookEditViewModel(GetWebhookSettings(), e);
}
