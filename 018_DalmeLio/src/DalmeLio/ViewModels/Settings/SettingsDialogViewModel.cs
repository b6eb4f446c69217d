/*
 * Builds the tab list for the settings dialog: fixed pages in a set order, two groups of pages
 * nested under parent tabs, an optional parent tab of plugin pages, and a debug page when allowed.
 * The plugin tab comes from account service providers that export a settings page type, and it is
 * inserted after the transfer page. SelectSection later turns a page type into a tab index and
 * resolves nested pages to their parent tab. OnReLoaded passes a reload on to whichever page is
 * selected.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.ViewModels.Settings.Email;
using DalmeLio.ViewModels.Settings.PowerTools;
using NeatView.ViewModels;

namespace DalmeLio.ViewModels.Settings;

public class SettingsDialogViewModel : SettingsPageViewModel
{
    public SettingsDialogViewModel()
    {
        // The order of this initializer is the tab order. Each page is built up before it is
        // added. Pages in the nested collections become children of a parent tab, not top-level
        // tabs.
        Items = new ObservableCollection<DialogViewModel>
        {
            new CommonSettingsVm().BuildUp(),
            new WindowsIntegrationSettingsVm().BuildUp(),
            new AppLockSettingsVm().BuildUp(),
            new BrowserSettingsVm().BuildUp(),
            new HotkeysSettingsVm().BuildUp(),
            new TransferSettingsVm().BuildUp(),
            new AppsSettingsVm().BuildUp(),
            new CompressionSettingsVm().BuildUp(),
            new EncryptionSettingsVm().BuildUp(),
            new ShareSettingsPageViewModel().BuildUp(),
            new ParentSettingsDialogViewModel(nameof(Strings.Localization), new ObservableCollection<DialogViewModel>
            {
                new PopupNotificationsVm().BuildUp(),
                new EmailSettingsVm().BuildUp(),
                new TelegramSettingsVm().BuildUp()
            }).BuildUp(),
            new DalmeLio.BackupSync.ViewModels.Backup.BackupSettingsVm().BuildUp(),
            new DalmeLio.BackupSync.ViewModels.ScheduledTransfer.ScheduledTransferSettingsVm().BuildUp(),
            new DalmeLio.BackupSync.ViewModels.FolderNotifications.FolderNotificationSettingsVm().BuildUp(),
            new ParentSettingsDialogViewModel(nameof(Strings.PowerTools), new ObservableCollection<DialogViewModel>
            {
                new NotesSettingsVm().BuildUp(),
                new ScreenRecordingSettingsVm().BuildUp(),
                new ScreenshotToolSettingsVm().BuildUp()
            }).BuildUp(),
            new McpSettingsVm().BuildUp(),
            new LicenseSettingsVm().BuildUp()
        };

        // This is null when no provider exports a settings page, and then the list stays as built.
        var pluginSettings = BuildPluginSettingsDialog();
        if (pluginSettings != null)
        {
            // Plugin pages go right after the transfer page; if that page is absent they go before
            // the last item. With 17 items and transfer at index 5, the insert lands at index 6.
            var transferIndex = Items.OfType<TransferSettingsVm>().FirstOrDefault() is { } transfer
                ? Items.IndexOf(transfer) + 1
                : Items.Count - 1;
            Items.Insert(transferIndex, pluginSettings);
        }

        // The debug page is added after the plugin insert, so when present it is always the last
        // tab.
        if (Global.AllowDebugSettings)
            Items.Add(new DebugSettingsVm().BuildUp());

        // This runs only once every insert is done, so it sees the plugin and debug pages too.
        RefreshMarginsMap(Items);
    }

    /// <summary>
    /// Account types are mapped to provider names, and Distinct leaves one page per provider even
    /// when a provider has several account types. Providers with no exported type, or whose
    /// instance is not a DialogViewModel, are skipped.
    /// </summary>
    private static ParentSettingsDialogViewModel BuildPluginSettingsDialog()
    {
        var items = new ObservableCollection<DialogViewModel>();
        var serviceProviderNames = AccountsProvider.Instance.AccountTypes
            .Select(static a => AccountsProvider.Instance.GetServiceProviderNameByAccountType(a))
            .Distinct();

        foreach (var serviceProviderName in serviceProviderNames)
        {
            var viewModelType = AccountsProvider.Instance.GetServiceExportedType(
                serviceProviderName, Literals.AccountSettingsVm);
            if (viewModelType == null)
                continue;

            // Activator.CreateInstance needs the exported type to have a public parameterless
            // constructor.
            if (Activator.CreateInstance(viewModelType) is not DialogViewModel viewModel)
                continue;

            viewModel.BuildUp();
            items.Add(viewModel);
        }

        // Returning null instead of an empty group lets the constructor skip the Plugins tab
        // entirely.
        if (items.Count <= 0)
            return null;

        return new ParentSettingsDialogViewModel(Strings.Plugins, items).BuildUp();
    }

    protected override Task OnReLoaded()
    {
        (Dialog.TabControl.SelectedContent as ISettingsPage)?.RaiseReloaded();
        return base.OnReLoaded();
    }

    /// <summary>
    /// Selects the tab for the given page type. A nested page selects its parent tab, because only
    /// parents are tab items.
    /// </summary>
    public void SelectSection(Type settingsPageType)
    {
        // Before the dialog's tab control exists there is nothing to select, so the call does
        // nothing.
        if (Dialog.TabControl == null)
            return;

        var items = Dialog.TabControl.Items.OfType<DialogViewModel>();
        // The match is on exact type, so a subclass of the requested type does not match.
        var item = items.FirstOrDefault(x => x.GetType() == settingsPageType);
        if (item == null)
        {
            // This is a second pass over group children. For example, asking for EmailSettingsVm
            // finds it inside the parent built with the notification pages and selects that
            // parent.
            foreach (var parent in items.OfType<ParentSettingsDialogViewModel>())
            {
                item = parent.Items.FirstOrDefault(i => i.GetType() == settingsPageType);
                if (item != null)
                {
                    item = parent;
                    break;
                }
            }
        }

        // An unknown type leaves the current selection unchanged.
        if (item != null)
            Dialog.TabControl.SelectedIndex = Dialog.TabControl.Items.IndexOf(item);
    }
}
