/*
 * Backs the settings page for the MCP integration. It reports whether the built-in HTTP server
 * holds a port, builds the command line and JSON config a tool client needs to launch the program,
 * and manages the access token. Enabled and WriteEnabled read their state from McpEnvironment,
 * while their setters write to Settings. OnLoaded subscribes to language changes and OnClosing
 * removes that handler, so the two must stay matched. The token is pushed into the page's password
 * box in code, either at once or queued on the box's dispatcher.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Models;
using DalmeLio.ViewModels.Mcp;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using Views;

namespace DalmeLio.ViewModels.Settings;

public class McpSettingsVm : DalmeLio.Dialogs.ViewModels.SettingsPageDialogViewModel<McpSettingsView, SettingsMcp>
{
    public override string Title =>
        Loc.Get("Settings_Mcp_Title");

    public override object Icon => FlatIcon.Get("code");

    /// <summary>
    /// Running means the HTTP server currently has a port number; no other check is made.
    /// </summary>
    public bool IsRunning => RalroRel.HttpServer.HttpServer.Port.HasValue;
    public bool IsUnlocked => McpEnvironment.Enabled;
    public string StatusText
    {
        get
        {
            // The locked text takes precedence, so while the feature is disabled the running state
            // is not shown at all.
            if (!McpEnvironment.Enabled) return Loc.Get("Settings_Mcp_Pro");
            return IsRunning
                ? Loc.Get("Settings_Mcp_Running")
                : Loc.Get("Settings_Mcp_Stopped");
        }
    }
    /// <summary>
    /// For the path C:\Apps\app.exe outside a hosted process this yields: claude mcp add dalmelio
    /// -- "C:\Apps\app.exe" --mcp. In a hosted build the trailing flag is left out.
    /// </summary>
    public string ClaudeCodeCommand => "claude mcp add dalmelio -- \"" + ExecutablePath() + "\"" + OptionalLaunchSuffix();

    /// <summary>
    /// The tool client starts the program as its stdio server; outside a hosted process it passes
    /// the proxy flag, as the command does.
    /// </summary>
    public string DesktopConfig => "{\"mcpServers\":{\"dalmelio\":{\"command\":\"" + ExecutablePath().Replace("dalmelio", "<name>").Replace("\\", "\\\\") + "\""
                                   + (IsDesktopBuild ? string.Empty : ",\"args\":[\"--mcp\"]") + "}}}";

    /// <summary>
    /// The flag that starts the stdio proxy (McpProxyLauncher), and is empty for hosted builds.
    /// </summary>
    private static string OptionalLaunchSuffix() => IsDesktopBuild ? string.Empty : " --mcp";

    private static bool IsDesktopBuild => IntegrationInfo.IsHostedProcess();

    public bool LaunchedForTesting => McpEnvironment.IsTestRun();
    public string TestModeWarning => !McpEnvironment.IsTestRun() ? null : Loc.Get("Settings_Mcp_TestMode");

    public bool Enabled
    {
        get => McpEnvironment.Enabled;
        set
        {
            // The getter reads McpEnvironment rather than Settings, so the bound value is whatever
            // McpEnvironment reports after this write. The status, unlock state and both
            // connection strings depend on this flag, so they are raised again. Turning the flag
            // on also tries to install the updater.
            Settings.Enabled = value;
            RaisePropertyChanged(nameof(Enabled));
            RaisePropertyChanged(() => StatusText);
            RaisePropertyChanged(() => IsUnlocked);
            if (value)
                UpdateLocator.TryInstallUpdater();
            RaisePropertyChanged(() => ClaudeCodeCommand);
            RaisePropertyChanged(() => DesktopConfig);
            ScheduleRefreshPasswordBox();
        }
    }

    public bool WriteForcedByEnvironment => McpEnvironment.IsWriteOverrideSet();
    public string WriteOverrideWarning => !McpEnvironment.IsWriteOverrideSet() ? null : Loc.Get("Settings_Mcp_WriteForced");

    public bool WriteEnabled
    {
        get => McpEnvironment.WriteEnabled;
        set
        {
            Settings.WriteEnabled = value;
            RaisePropertyChanged(nameof(WriteEnabled));
        }
    }

    public bool AllowLocalFiles
    {
        get => Settings.AllowLocalFiles;
        set
        {
            Settings.AllowLocalFiles = value;
            RaisePropertyChanged(nameof(AllowLocalFiles));
        }
    }

    /// <summary>
    /// Both copy commands go through CopyToClipboard, so a clipboard failure does not escape the
    /// command.
    /// </summary>
    public ICommand CopyClaudeCodeCommand => new DelegateCommand(delegate { CopyToClipboard(ClaudeCodeCommand); });
    public ICommand CopyDesktopConfigCommand => new DelegateCommand(delegate { CopyToClipboard(DesktopConfig); });
    public ICommand ConnectAssistantCommand => new DelegateCommand(ConnectAssistant);
    public ICommand CopyTokenCommand => new DelegateCommand(() => System.Windows.Clipboard.SetText(McpBridgeHost.GetToken()));
    public ICommand RotateTokenCommand => new DelegateCommand(RotateToken);

    protected override Task OnLoaded()
    {
        // The token is written straight away here. The language handler keeps the localized status
        // and warning texts current while the page is open.
        RefreshPasswordBox();
        Loc.Current.PropertyChanged += LocOnPropertyChanged;
        return base.OnLoaded();
    }

    protected override Task OnReLoaded()
    {
        ScheduleRefreshPasswordBox();
        return base.OnReLoaded();
    }

    protected override Task OnClosing(CancelEventArgs args)
    {
        // Detaches the handler added in OnLoaded, so the shared localization object stops calling
        // into a closed page.
        Loc.Current.PropertyChanged -= LocOnPropertyChanged;
        return base.OnClosing(args);
    }

    private void LocOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        RaisePropertyChanged(() => StatusText);
        RaisePropertyChanged(() => TestModeWarning);
        RaisePropertyChanged(() => WriteOverrideWarning);
    }

    private void RefreshPasswordBox()
    {
        // A WPF PasswordBox's Password cannot be data-bound, so the token is set here in code. If
        // there is no dialog or box yet, nothing happens.
        if (Dialog?.ApiKeyBox != null)
            Dialog.ApiKeyBox.Password = McpBridgeHost.GetToken();
    }

    private void ScheduleRefreshPasswordBox()
    {
        // Without a box there is no dispatcher to queue on, so the refresh is skipped. Otherwise
        // it is posted at Loaded priority and runs after higher-priority work already queued on
        // that thread, such as layout and rendering.
        Dispatcher dispatcher = Dialog?.ApiKeyBox == null ? null : Dialog.ApiKeyBox.Dispatcher;
        if (dispatcher == null)
        {
            return;
        }

        dispatcher.BeginInvoke(
            new Action(RefreshPasswordBox),
            DispatcherPriority.Loaded);
    }

    private async void ConnectAssistant()
    {
        UpdateLocator.TryInstallUpdater();

        McpConnectDialogViewModel vm = ContainerExtensions.BuildUp(new McpConnectDialogViewModel());
        // Falls back to the global overlay when this page has no dialog. If neither exists, the
        // connect dialog is not shown.
        SubDialogOverlay overlay = Dialog?.Overlay ?? SubDialogOverlay.GetGlobalOverlay();
        if (overlay != null)
        {
            await overlay.ShowDialog(vm.AsTitleDialog());
        }
    }

    private async void RotateToken()
    {
        var vm = new TextMessageDialogViewModel(
            Loc.Get("Settings_Mcp_RotateConfirm"), MessageBoxButton.YesNo, MessageBoxImage.Question);
        await Dialog.Overlay.ShowDialog(vm);
        // The token is replaced only on an explicit Yes; any other answer leaves it as it was.
        if (vm.Result == MessageBoxResult.Yes)
        {
            McpBridgeHost.RotateToken();
            RefreshPasswordBox();
        }
    }

    private static string ExecutablePath() => IntegrationInfo.GetExecutablePath();

    private static void CopyToClipboard(string text)
    {
        // Clipboard errors are swallowed, so a failed copy gives the user no message.
        try { System.Windows.Clipboard.SetText(text); }
        catch (Exception) { /* clipboard unavailable */ }
    }
}
