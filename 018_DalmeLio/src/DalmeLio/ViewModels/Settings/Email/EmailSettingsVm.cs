/*
 * Backs the email settings dialog. Every editable property reads and writes one lazily fetched
 * SettingsEmail object. OnLoaded copies the stored password into both password boxes, builds the
 * provider list and selects the stored provider or the first one; selecting a provider writes its
 * name and preset connection values into the settings. Test copies a password from one of the
 * boxes into the settings, asks for a recipient, and sends through NotificationService with a busy
 * dialog, then reports the result or an error. SettingService and NotificationService must be
 * assigned before the dialog loads or Test runs.
 */
#nullable disable
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Requests.Services;
using GalaSoft.MvvmLight;
using Microsoft.Extensions.Logging;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;


namespace DalmeLio.ViewModels.Settings.Email;

sealed class EmailSettingsVm : DialogViewModel<global::Views.EmailSettingsView>
{
	/// <summary>
	/// Filled on first read of Settings; every field property below edits this same instance, not a
	/// copy of it.
	/// </summary>
	private SettingsEmail _settings;
	public override object Icon=>FlatIcon.Get(StringTable.Lookup(-1905627023));
	private ILogger<EmailSettingsVm> _logger;
	public ILogger<EmailSettingsVm> Logger
	{
		get => _logger;
		set => _logger = value;
	}
	private ISettingsService _settingService;
	public ISettingsService SettingService
	{
		get => _settingService;
		set => _settingService = value;
	}
	private INotificationRequestService _notificationService;
	public INotificationRequestService NotificationService
	{
		get => _notificationService;
		set => _notificationService = value;
	}
	private List<ProviderConnectionViewModel> _providers;
	public List<ProviderConnectionViewModel> Providers { get => _providers; private set => _providers = value; }
    private ProviderConnectionViewModel _selectedProvider;
    public ProviderConnectionViewModel SelectedProvider
    {
	    get => _selectedProvider;
	    set
	    {
		    // Without this guard, reassigning the current provider would rerun ApplyProvider and
		    // overwrite host, port and SSL values the user has typed.
		    if (Equals(value, _selectedProvider))
			    return;
		    _selectedProvider = value;

		    this.RaisePropertyChanged(StringTable.Lookup(-1905627135));
		    this.RaisePropertyChanged(() => IsCustomEmailProviderSelected);
		    this.RaisePropertyChanged(() => IsGoogleEmailProviderSelected);

		    // Runs after the notifications, so the Host, Port and EnableSsl setters raise their
		    // own change events as they are overwritten.
		    ApplyProvider(value);
	    }
    }

    /// <summary>
    /// Only non-null preset values overwrite the settings. Choosing the first CreateProviders entry
    /// sets its host, port 587 and SSL on; the second entry has only a name, so the stored host,
    /// port and SSL stay as they are.
    /// </summary>
    private void ApplyProvider(ProviderConnectionViewModel provider)
    {
	    Settings.Provider = provider.ProviderName;
	    if (provider.Host != null)
	    {
		    Host = provider.Host;
	    }

	    if (provider.Port != null)
	    {
		    Port = provider.Port.Value;
	    }

	    if (provider.IsSsl != null)
	    {
		    EnableSsl = provider.IsSsl.Value;
	    }
    }


    public bool IsCustomEmailProviderSelected
    {
	    get
	    {
		    // Matches the name of the second CreateProviders entry; a null selection gives false.
		    var newPropertyValue = SelectedProvider?.ProviderName == StringTable.Lookup(-1905627114);
		    return newPropertyValue;
	    }
    }

    public bool IsGoogleEmailProviderSelected
    {
	    get
	    {
		    // Matches the name of the first CreateProviders entry, which is the one StorePassword
		    // treats specially.
		    var newPropertyValue = SelectedProvider?.ProviderName == StringTable.Lookup(-1905627099);
		    return newPropertyValue;
	    }
    }
    /// <summary>
    /// The first access calls SettingService, so any bound property read before SettingService is
    /// set throws.
    /// </summary>
    public SettingsEmail Settings => _settings ?? (_settings = SettingService.GetSettings<SettingsEmail>());

	public override string Title => Loc.Get(StringTable.Lookup(-1905627087));

	#region Commands
	/// <summary>
	/// A new command is built on each get; Test is enabled only with a provider, a host and a
	/// username.
	/// </summary>
	public ICommand TestCommand => new DelegateCommand(Test, CanTest);

    private bool CanTest()
    {
	    return SelectedProvider != null && 
	           !string.IsNullOrEmpty(Host) && 
	           !string.IsNullOrEmpty(Username);
    }


    public ICommand NavigateExternalCommand => new DelegateCommand<string>(NavigateExternal);

    #endregion

    public string Host
    {
		get => Settings.Host;

		set
		{
			Settings.Host = value;
			this.RaisePropertyChanged(() => Host);
		}
	}

	public int Port
    {
		get => Settings.Port;

		set
		{
			Settings.Port = value;
			this.RaisePropertyChanged(() => Port);
		}
	}

	public bool EnableSsl
	{
		get => Settings.EnableSsl;

		set
		{
			Settings.EnableSsl = value;
			this.RaisePropertyChanged(() => EnableSsl);
		}
	}

	public string Username
	{
		get => Settings.Username;

		set
		{
			Settings.Username = value;
			this.RaisePropertyChanged(() => Username);
		}
	}

	public string SenderEmail
	{
		get => Settings.SenderEmail;

		set
		{
			Settings.SenderEmail = value;
			this.RaisePropertyChanged(() => SenderEmail);
		}
	}

	/// <summary>
	/// Refills the password boxes on reload but keeps the existing provider list and selection.
	/// </summary>
	protected override Task OnReLoaded()
	{
		Dialog.PasswordBox1.Password = Settings.Password;
		Dialog.PasswordBox2.Password = Settings.Password;
		return base.OnReLoaded();
	}

	protected override Task OnLoaded()
	{
		Dialog.PasswordBox1.Password = Settings.Password;
		Dialog.PasswordBox2.Password = Settings.Password;
        Providers = CreateProviders();
        this.RaisePropertyChanged(() => Providers);
        // Assigning the selection runs ApplyProvider. If no entry matches the stored name, the
        // first entry is chosen and its host, port 587, SSL and name replace the stored ones.
        SelectedProvider = Providers.FirstOrDefault(IsCurrentProvider) ?? Providers.First();
		return base.OnLoaded();
	}

	/// <summary>
	/// StorePassword runs first, so the test send uses whatever password is currently typed rather
	/// than the saved one.
	/// </summary>
	private async void Test()
    {
        StorePassword();
        // Whitespace-only sender email counts as blank, so the username becomes the suggested
        // recipient.
        var recipient = (string.IsNullOrWhiteSpace(Settings.SenderEmail) ? Settings.Username : Settings.SenderEmail);
        var dialog = new TestEmailPromptDialogViewModel(recipient).BuildUp();
        await Dialog.SubDialog.ShowDialog(new TitledDialogViewModel(dialog));
		// A cancelled prompt stops here, before anything is sent or the busy dialog appears.
		if (!dialog.DialogResult) return;
		var id = dialog.Text?.Trim();

		var busyDialog = new BusyDialogViewModel();
		try
        {
	        // Not awaited, so the send starts while the busy dialog is shown; each path below
	        // closes it before showing the next dialog.
	        Dialog.SubDialog.ShowDialog(busyDialog);
	        var info = await NotificationService.SendTestEmailNotification(id);
	        await busyDialog.Close();
            await Dialog.SubDialog.ShowDialog(DialogsUtil.Information(Loc.Get(StringTable.Lookup(-1905626995), info)));
        } 
		catch (Exception) 
		{
	        // Any exception from the send ends here; the exception text is not shown, only fixed
	        // localized messages.
	        await busyDialog.Close();
	        await Dialog.SubDialog.ShowDialog(DialogsUtil.Error(Loc.Get(StringTable.Lookup(-1905626964)), StringTable.Lookup(-1905627060), StringTable.Lookup(-1905627038)));
        }
    }
    void StorePassword()
    {
	    // For the first provider, the sender email is forced to the username and the password
	    // comes from the second box; every other provider uses the first box.
	    if (SelectedProvider.ProviderName == StringTable.Lookup(-1905627099))
	    {
		    SenderEmail = Username;
		    Settings.Password = Dialog.PasswordBox2.Password;
	    }
	    else
	    {
		    Settings.Password = Dialog.PasswordBox1.Password;
	    }
    }

	/// <summary>
	/// Rebuilt on each load. Only the first entry carries presets; the second supplies just a name
	/// for IsCustomEmailProviderSelected.
	/// </summary>
	private List<ProviderConnectionViewModel> CreateProviders()
	{
		return new()
		{
			new ProviderConnectionViewModel
			{
				ProviderName = StringTable.Lookup(-1905627099), 
				Host = StringTable.Lookup(-1905626678)
				, Port = 587, IsSsl = true,
			},
			new ProviderConnectionViewModel
			{
				ProviderName = StringTable.Lookup(-1905627114)
			}
		};
	}

	/// <summary>
	/// UseShellExecute makes the shell open the string with its default handler instead of starting
	/// it as an executable.
	/// </summary>
	private void NavigateExternal(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

	private bool IsCurrentProvider(ProviderConnectionViewModel provider) => provider.ProviderName == Settings.Provider;
}
