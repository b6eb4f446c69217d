/*
 * A view model for an email settings dialog. It edits a SettingsEmail object fetched lazily from
 * SettingService, and each property edit writes straight into that object. On load it builds two
 * provider presets and selects the one whose name matches the stored Provider, or the first.
 * Selecting a preset copies its host, port and SSL flag into the settings wherever the preset
 * defines them. Passwords live in two password boxes on the view: both are filled from the stored
 * password on load, and UpdatePassword copies one of them back depending on the provider. The test
 * command saves the password, asks for a recipient and sends a test message through
 * NotificationService, showing busy, result and error dialogs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;
using App.Views;
using Autofac;
using DalmeLio.Core;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Core.Services.Implementation;
using DalmeLio.Dialogs;
using DalmeLio.Requests.Services;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Extensions.Logging;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

internal sealed class EmailSettingsViewModel : DialogViewModel<EmailSettingsDialogView>
{
    /// <summary>
    /// Null until Settings is first read, then cached.
    /// </summary>
    private DalmeLio.Core.Models.Settings.SettingsEmail settings;
    private ConnectionProfileViewModel selectedProvider;
    private ILogger<EmailSettingsViewModel> logger;
    private ISettingsService settingService;
    private INotificationRequestService notificationService;
    private List<ConnectionProfileViewModel> providers;

    public EmailSettingsViewModel()
    {
    }

    public override object Icon => FlatIcon.Get( StringTable.Lookup( 807482940 ) );

    /// <summary>
    /// The services arrive through these setters rather than through the empty constructor, so each
    /// is null until assigned; SettingService must be set before Settings is first read.
    /// </summary>
    public ILogger<EmailSettingsViewModel> Logger
    {
        get => logger;
        set => logger = value;
    }

    public ISettingsService SettingService
    {
        get => settingService;
        set => settingService = value;
    }

    public INotificationRequestService NotificationService
    {
        get => notificationService;
        set => notificationService = value;
    }

    public List<ConnectionProfileViewModel> Providers
    {
        get => providers;
        private set => providers = value;
    }

    /// <summary>
    /// Re-setting an equal value does nothing, so the preset is not applied again. Otherwise the
    /// setter raises notifications for itself and both provider flags, then applies the preset.
    /// </summary>
    public ConnectionProfileViewModel SelectedProvider
    {
        get => selectedProvider;
        set
        {
            if ( Equals( value, selectedProvider ) )
                return;

            selectedProvider = value;
            RaisePropertyChanged( StringTable.Lookup( 807482892 ) );
            RaisePropertyChanged( ( ) => IsCustomEmailProviderSelected );
            RaisePropertyChanged( ( ) => IsGoogleEmailProviderSelected );

            OnProviderChanged( value );
        }
    }

    /// <summary>
    /// Expects a non-null preset. Provider always takes the preset name, while host, port and SSL
    /// change only where the preset defines them. The second preset defines none of them, so it
    /// keeps the user's values; the first sets its host, port 587 and SSL on.
    /// </summary>
    private void OnProviderChanged( ConnectionProfileViewModel preset )
    {
        Settings.Provider = preset.ProviderName;
        if ( preset.Host != null )
            Host = preset.Host;
        if ( preset.Port.HasValue )
            Port = preset.Port.Value;
        if ( preset.IsSsl.HasValue )
            EnableSsl = preset.IsSsl.Value;
    }

    /// <summary>
    /// Both flags compare the selected preset's name with table strings, and both are false when
    /// nothing is selected.
    /// </summary>
    public bool IsCustomEmailProviderSelected
    {
        get { return SelectedProvider?.ProviderName == StringTable.Lookup( 807482979 ); }
    }

    public bool IsGoogleEmailProviderSelected
    {
        get { return SelectedProvider?.ProviderName == StringTable.Lookup( 807482992 ); }
    }

    /// <summary>
    /// The first read calls SettingService.GetSettings; later reads return that same instance, so
    /// every setter below edits it in place.
    /// </summary>
    public SettingsEmail Settings => settings ?? ( settings = SettingService.GetSettings<SettingsEmail>() );

    public override string Title => Loc.Get( StringTable.Lookup( 807483004 ) );

    /// <summary>
    /// Each read builds a new command, and CanTest decides whether it is enabled.
    /// </summary>
    public ICommand TestCommand
    {
        get { return new DelegateCommand( Test, CanTest ); }
    }

    public ICommand NavigateExternalCommand
    {
        get { return new DelegateCommand<string>( NavigateTo ); }
    }

    /// <summary>
    /// Requires a selected provider plus a non-empty Host and Username; port and password are not
    /// checked.
    /// </summary>
    private bool CanTest( )
    {
        return SelectedProvider != null && !string.IsNullOrEmpty( Host ) && !string.IsNullOrEmpty( Username );
    }

    /// <summary>
    /// UpdatePassword runs first, so Settings.Password reflects the password box before the test
    /// mail is sent.
    /// </summary>
    private async void Test( )
    {
        UpdatePassword( );

        // The prompt gets SenderEmail, or Username when the sender is blank or whitespace.
        string id = !string.IsNullOrWhiteSpace( Settings.SenderEmail ) ? Settings.SenderEmail : Settings.Username;

        EmailPromptViewModel testDialogViewModel = new EmailPromptViewModel(id).BuildUp();

        await Dialog.DialogOverlay.ShowDialog( new TitledDialogViewModel( testDialogViewModel ) );

        // Closing the prompt without a positive result ends the test with nothing sent.
        if ( !testDialogViewModel.DialogResult )
            return;

        // Recipient is trimmed, and is null if the prompt text is null.
        string recipient = testDialogViewModel.Text?.Trim();
        BusyDialogViewModel busyDialogViewModel = new BusyDialogViewModel();

        try
        {
            // Not awaited, because awaiting a dialog waits for it to close (as with the prompt
            // above); the send proceeds while the busy overlay is shown.
            Dialog.DialogOverlay.ShowDialog( busyDialogViewModel );
            string result = await NotificationService.SendTestEmailNotification( recipient );

            // The busy overlay is closed on both paths before the result or error dialog appears;
            // the service's result string is formatted into the success message.
            await busyDialogViewModel.Close(true);
            await Dialog.DialogOverlay.ShowDialog( DialogsUtil.Information( Loc.Get( StringTable.Lookup( 807483387 ), result ) ) );
        }
        catch ( Exception )
        {
            await busyDialogViewModel.Close(true);
            await Dialog.DialogOverlay.ShowDialog( DialogsUtil.Error( Loc.Get( StringTable.Lookup( 807483356 ) ) ) );
        }
    }
    
    /// <summary>
    /// Each setter below writes through to Settings and raises its own change notification.
    /// </summary>
    public string Host
    {
        get => Settings.Host;
        set
        {
            Settings.Host = value;
            RaisePropertyChanged( ( ) => Host );
        }
    }

    public int Port
    {
        get => Settings.Port;
        set
        {
            Settings.Port = value;
            RaisePropertyChanged( ( ) => Port );
        }
    }

    public bool EnableSsl
    {
        get => Settings.EnableSsl;
        set
        {
            Settings.EnableSsl = value;
            RaisePropertyChanged( ( ) => EnableSsl );
        }
    }

    public string Username
    {
        get => Settings.Username;
        set
        {
            Settings.Username = value;
            RaisePropertyChanged( ( ) => Username );
        }
    }

    public string SenderEmail
    {
        get => Settings.SenderEmail;
        set
        {
            Settings.SenderEmail = value;
            RaisePropertyChanged( ( ) => SenderEmail );
        }
    }

    /// <summary>
    /// On reload only the password boxes are refilled; providers and the selection stay as they
    /// were.
    /// </summary>
    protected override Task OnReLoaded( )
    {
        Dialog.CurrentPassword.Password = Settings.Password;
        Dialog.NewPassword.Password = Settings.Password;
        return base.OnReLoaded( );
    }

    protected override Task OnLoaded( )
    {
        // Both boxes start with the stored password, so whichever box UpdatePassword reads holds a
        // value.
        Dialog.CurrentPassword.Password = Settings.Password;
        Dialog.NewPassword.Password = Settings.Password;

        Providers = GetEmailProviderPresets( );
        RaisePropertyChanged( ( ) => Providers );

        // The list always has two entries, so First cannot fail. Because selecting runs
        // OnProviderChanged, a stored match with the first preset resets host, port and SSL to
        // that preset's values.
        SelectedProvider = Providers.FirstOrDefault( IsCurrentEmailProvider ) ?? Providers.First( );

        return base.OnLoaded( );
    }

    /// <summary>
    /// Returns a fresh list on each call. The first preset fixes host, port 587 and SSL; the second
    /// carries only a name.
    /// </summary>
    private List<ConnectionProfileViewModel> GetEmailProviderPresets()
    {
        return new List<ConnectionProfileViewModel>
        {
            new ConnectionProfileViewModel { ProviderName = StringTable.Lookup( 807482992 ), Host = StringTable.Lookup( 807482967 ), Port = 587, IsSsl = true },
            new ConnectionProfileViewModel { ProviderName = StringTable.Lookup( 807482979 ) }
        };
    }

    /// <summary>
    /// Assumes a selected provider. For the preset whose name IsGoogleEmailProviderSelected checks,
    /// SenderEmail is forced to Username and the password comes from NewPassword; any other preset
    /// uses CurrentPassword.
    /// </summary>
    private void UpdatePassword( )
    {
        if ( SelectedProvider.ProviderName == StringTable.Lookup( 807482992 ) )
        {
            SenderEmail = Username;
            Settings.Password = Dialog.NewPassword.Password;
        }
        else
        {
            Settings.Password = Dialog.CurrentPassword.Password;
        }
    }

    /// <summary>
    /// Shell execute lets the OS open the string with its registered handler instead of treating it
    /// as an executable path.
    /// </summary>
    private void NavigateTo( string url )
    {
        Process.Start(new ProcessStartInfo( url ) { UseShellExecute = true });
    }

    /// <summary>
    /// Plain string equality with the stored Provider, so a stored value that differs from both
    /// names matches no preset.
    /// </summary>
    private bool IsCurrentEmailProvider( ConnectionProfileViewModel preset )
    {
        return preset.ProviderName == Settings.Provider;
    }
};
