using DalmeLio.Core.Base;
using Autofac;
using GalaSoft.MvvmLight;
using NeatView.Misc;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Models.Constants;
using System;
using System.Collections.Generic;

/// <summary>
/// Shows an account's storage usage; services arrive by property injection, so they are null until
/// OnBuiltUp runs.
/// </summary>
public sealed class StorageQuotaViewModel : ViewModelBase, IBuildUpInitialize, IDisposable
{
    private StorageQuota _quota;
    private Exception _lockError;
    private DalmeLio.Core.Services.ICacheService _cacheService;
    private DalmeLio.Core.Services.ITriggerService _triggerService;
    private readonly DalmeLio.Browser.Item.BrowserItemViewModel _parent;

    public StorageQuotaViewModel(DalmeLio.Browser.Item.BrowserItemViewModel vm)
    {
        _parent = vm;
        LeakTracker.Track(this);
    }

    public DalmeLio.Core.Services.ICacheService CacheService
    {
        get { return _cacheService; }
        set { _cacheService = value; }
    }

    public DalmeLio.Core.Services.ITriggerService TriggerService
    {
        get { return _triggerService; }
        set { _triggerService = value; }
    }

    public int Value
    {
        get
        {
            // Percentage from 0 to 100, truncated: 3.5 GB used of 10 GB gives 35. Unlimited or
            // missing quota shows 0.
            if (!HasQuota || Quota.IsUnlimited)
                return 0;

            return (int)((double)Quota.UsedSpace / Quota.TotalSpace * 100);
        }
    }

    /// <summary>
    /// An unlimited quota counts as no quota, which hides the usage display.
    /// </summary>
    public bool HasQuota
    {
        get
        {
            var q = Quota;
            return q != null && !q.IsUnlimited;
        }
    }

    public Exception Error
    {
        get { return _lockError; }
        set
        {
            if (Equals(value, _lockError))
                return;

            _lockError = value;
            RaisePropertyChanged(nameof(Error));
        }
    }

    public StorageQuota Quota
    {
        get { return _quota; }
        // Value and HasQuota derive from Quota, so both are raised whenever it changes.
        private set
        {
            if (Equals(value, _quota))
                return;

            _quota = value;
            RaisePropertyChanged(nameof(Quota));
            RaisePropertyChanged(nameof(Value));
            RaisePropertyChanged(nameof(HasQuota));
        }
    }

    public DalmeLio.Browser.Item.BrowserItemViewModel Vm
    {
        get { return _parent; }
    }

    public async System.Threading.Tasks.Task RefreshQuotaAsync()
    {
        var connectionManager = DalmeLio.Core.Base.ConnectionManagerProvider.GetConnectionManager(Vm.Account);

        try
        {
            var result = await connectionManager.GetQuota(Vm.Model);

            // Error is cleared only after a successful fetch; a failure keeps the last good quota
            // and sets Error.
            Quota = result;
            Error = null;

            if (Quota != null)
            {
                // Stores the quota on the account and stamps the refresh time, so other views of
                // the same account skip an immediate refetch.
                Vm.Account.Quota = Quota;
                _cacheService?.Set(CachePrefix.GetKey(CacheKey.AccountFreeSpace, Vm.Account.ID), DateTime.Now);
            }
        }
        catch (Exception ex)
        {
            Error = ex;
        }
    }

    public void Dispose()
    {
        TriggerService.UnsubscribeFromAll(this);
    }

    public void OnBuiltUp()
    {
        TriggerService.Subscribe<DalmeLio.Core.Models.Notifications.FreeSpaceUpdated>(this, OnFreeSpaceUpdated);
         
        DateTime? lastTimeUpdateExecutedDate = CacheService?.Get<DateTime>(CachePrefix.GetKey(CacheKey.AccountFreeSpace, Vm.Account.ID));

        // No cached quota means a fetch now, in the background, without blocking the UI build.
        if (Vm.Account.Quota == null)
        {
           global::System.Threading.Tasks.Task.Run(RefreshQuotaAsync);
            return;
        }

        Quota = Vm.Account.Quota;

        // With a quota but no timestamp, the cached quota is shown and no refresh is started.
        if (!lastTimeUpdateExecutedDate.HasValue)
            return;

        var howMuchTimeElapsedSinceLastUpdate = DateTime.Now - lastTimeUpdateExecutedDate;
        // Refreshes only when the last fetch is at least two minutes old.
        if (howMuchTimeElapsedSinceLastUpdate?.TotalMinutes >= 2)
            global::System.Threading.Tasks.Task.Run(RefreshQuotaAsync);
    }

    private void OnFreeSpaceUpdated(DalmeLio.Core.Models.Notifications.FreeSpaceUpdated notification)
    {
        // Notifications are broadcast for every account; only the one for this account applies.
        if (Vm.Account.ID != notification.AccountId)
            return;

        Quota = notification.Quota;
    }
}


/// <summary>
/// Last-chance crash reporting: logs, then shows a report window, falling back to a message box,
/// and never throws.
/// </summary>
public static class ErrorReporter
{
    private static bool _isReentrant = false;

    public static void Report(System.Exception exception, string format)
    {
        bool ownsFlag = false;
        try
        {
            // Guard against recursion when the popup itself throws (e.g. a binding
            // failure inside the report window), which would otherwise either
            // stack-overflow or, worse, surface back to the caller.
            if (_isReentrant)
            {
                TryLogError(format, exception);
                return;
            }

            // The flag is static and not thread-safe; two threads reporting at once can both pass
            // the check.
            _isReentrant = true;
            ownsFlag = true;

            TryLogError(format, exception);

            string body = BuildReportBody(exception, format);

            if (!TryShowExceptionsWindow(body))
            {
                // WPF not available (no Application, headless, shutting down).
                // Last-resort native message box so the crash is never silent.
                TryShowMessageBox(body);
            }
        }
        catch
        {
            // Absolute last line of defence: an exception must never escape this
            // handler and bring the host process down with an unrelated frame.
        }
        finally
        {
            // Cleared even after a failure so the next unrelated crash still shows a window.
            if (ownsFlag)
                _isReentrant = false;
        }
    }

    // Dispatches to the UI thread when necessary and waits for the dialog to close.
    private static bool TryShowExceptionsWindow(string body)
    {
        try
        {
            global::System.Windows.Threading.Dispatcher dispatcher = global::System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null)
                return false;

            // Already on the UI thread: shown directly, because Invoke from there would run inline
            // anyway.
            if (dispatcher.CheckAccess())
            {
                new BugReportWindow(body).ShowDialog();
                return true;
            }

            // Invoke both blocks the calling thread and marshals onto the UI thread, so
            // we never touch window APIs from a background-thread context.
            dispatcher.Invoke(() => new BugReportWindow(body).ShowDialog());
            return true;
        }
        catch
        {
            return false;
        }
    }

    private static void TryShowMessageBox(string body)
    {
        try
        {
            global::System.Windows.MessageBox.Show(
                body,
                "DalmeLio ~ Emergency Maneuver",
                global::System.Windows.MessageBoxButton.OK,
                global::System.Windows.MessageBoxImage.Error);
        }
        catch
        {
            // Nothing more we can do.
        }
    }

    private static string BuildReportBody(System.Exception exception, string format)
    {
        var sb = new System.Text.StringBuilder("Ignition triggered.");
        sb.AppendLine();
        sb.AppendLine();

        // The format argument is shown as a code, not used as a format string.
        sb.Append("Code: ").AppendLine(format);

        try
        {
            if (DalmeLio.Core.Base.AppInfoProvider.Instance != null)
                sb.Append("Version: ").Append(DalmeLio.Core.Base.AppInfoProvider.Instance.Version)
                  .AppendLine(Environment.Is64BitProcess ? "x64" : "x86");
        }
        catch
        {
            // Version info is a nicety; never let it mask the real exception.
        }

        sb.AppendLine();

        // Walks the inner exception chain, outermost first, so the root cause comes last.
        for (System.Exception ex = exception; ex != null; ex = ex.InnerException)
        {
            sb.AppendLine(ex.GetType().FullName);
            sb.Append("Exception: ").AppendLine(ex.Message);
            sb.Append("StackTrace: ").AppendLine(ex.StackTrace);
            sb.AppendLine();
        }

        return sb.ToString();
    }

    private static void TryLogError(string format, System.Exception exception)
    {
        try
        {
            ErrorLogger.WriteErrorLog(format, exception);
        }
        catch
        {
            // Logging must never throw from the crash handler.
        }
    }
}

public sealed partial class ScreenshotLaunchHandler : LaunchHandler
{
    public ScreenshotLaunchHandler()
    {
    }

    public override void Execute(DalmeLio.Core.Models.LaunchVerb verb)
    {
        var screenshot = (DalmeLio.Models.CommandLineVerbs.ScreenshotVerb)verb;

        if (SingleInstanceGuard.WaitForAcquire(() => ForwardToRunningInstance(screenshot)))
        {
            LaunchHandler.ShutdownApplication();
            return;
        }

        GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();
        LaunchHandler.InitializeServices();

        LaunchHandler.ShowMainWindow(new DalmeLio.Models.CommandLineVerbs.BrowseVerb
        {
            PageToOpen = new DalmeLio.Dialogs.ViewModels.ScreenshotPageViewModel(screenshot.FilePath),
        });
    }
}

/// <summary>
/// Wraps a command so its action only runs when the current licence covers the feature; otherwise
/// shows an upgrade dialog.
/// </summary>
public sealed class LicensedCommand : System.Windows.Input.ICommand
{
    private readonly System.Windows.Input.ICommand _inner;
    private readonly DalmeLio.Models.License.LicenseFeature _feature;
    private DalmeLio.Core.Services.ILicensingService _licensingService;

    public LicensedCommand(System.Windows.Input.ICommand inner, DalmeLio.Models.License.LicenseFeature feature, DalmeLio.Core.Services.ILicensingService licensingService)
    {
        _inner = inner;
        _feature = feature;
        _licensingService = licensingService;
    }

    private DalmeLio.Core.Services.ILicensingService Resolve()
    {
        // The licensing service is resolved lazily from the container once and then cached; a
        // failed resolve is retried next time.
        if (_licensingService != null)
            return _licensingService;

        try
        {
            _licensingService = DalmeLio.Core.Base.ContainerService.GetContainer()?.ResolveOptional<DalmeLio.Core.Services.ILicensingService>();
        }
        catch
        {
        }

        return _licensingService;
    }

    public bool CanExecute(object parameter)
    {
        // CanExecute ignores the licence so gated commands stay clickable and can show the upgrade
        // dialog.
        return _inner?.CanExecute(parameter) ?? true;
    }

    public void Execute(object parameter)
    {
        DalmeLio.Core.Services.ILicensingService service = Resolve();
        // Without a licensing service the command runs unrestricted.
        if (service == null || service.CanUse(_feature))
        {
            _inner?.Execute(parameter);
            return;
        }

        var dialog = global::DalmeLio.Core.Misc.ContainerExtensions.BuildUp(new DalmeLio.Dialogs.ViewModels.License.NotAvailableInThisPlanDialogViewModel(service.GetRequiredTier(_feature), _feature), false);

        var subDialog = NeatView.Controls.SubDialogOverlay.GetDialogsOverlay()?.Create();
        subDialog?.ShowDialog(dialog.AsTitleDialog(false), false);
    }

    /// <summary>
    /// Forwards subscriptions to the inner command, so nothing is raised when there is none.
    /// </summary>
    public event EventHandler CanExecuteChanged { add { if (_inner != null) _inner.CanExecuteChanged += value; } remove { if (_inner != null) _inner.CanExecuteChanged -= value; } }
}

public sealed class IntegrationInfo
{
    private string _key;
    private string _displayName;
    private McpClientSetupKind _kind;
    private string _configFilePath;
    private string _configRootKey = StringTable.Lookup(-1905525478);
    private readonly System.Collections.Generic.List<string> _installMarkerPaths = new System.Collections.Generic.List<string>();
    private bool _isInstalled;
    private int _sortOrder;
    private string _logoName = StringTable.Lookup(-1905525459);
    private string _version;
    private string _command;
    private string _link;
    private readonly System.Collections.Generic.List<string> _steps = new System.Collections.Generic.List<string>();
    private string _snippet;
    private string _hint;

    public IntegrationInfo()
    {
    }

    public string Key
    {
        get { return _key; }
        set { _key = value; }
    }

    public string DisplayName
    {
        get { return _displayName; }
        set { _displayName = value; }
    }

    public McpClientSetupKind Kind
    {
        get { return _kind; }
        set { _kind = value; }
    }

    public string ConfigFilePath
    {
        get { return _configFilePath; }
        set { _configFilePath = value; }
    }

    public string ConfigRootKey
    {
        get { return _configRootKey; }
        set { _configRootKey = value; }
    }

    public System.Collections.Generic.List<string> InstallMarkerPaths
    {
        get { return _installMarkerPaths; }
    }

    public bool IsInstalled
    {
        get { return _isInstalled; }
        set { _isInstalled = value; }
    }

    public int SortOrder
    {
        get { return _sortOrder; }
        set { _sortOrder = value; }
    }

    public string LogoName
    {
        get { return _logoName; }
        set { _logoName = value; }
    }

    /// <summary>
    /// Null when no icon exists for LogoName; otherwise an 18x18 copy.
    /// </summary>
    public object Logo
    {
        get
        {
            var viaResource = NeatView.Controls.FlatIcon.Get(LogoName);
            return viaResource == null
                ? (object)null
                : (object)viaResource.Resize(18, 18);
        }
    }

    /// <summary>
    /// Empty string rather than null when not installed, so the badge binding renders nothing.
    /// </summary>
    public string InstalledBadge
    {
        get
        {
            if (!IsInstalled)
                return string.Empty;

            return Loc.Get("Label.Connected");
        }
    }

    public string Version
    {
        get { return _version; }
        set { _version = value; }
    }

    public string Command
    {
        get { return _command; }
        set { _command = value; }
    }

    public string Link
    {
        get { return _link; }
        set { _link = value; }
    }

    public System.Collections.Generic.List<string> Steps
    {
        get { return _steps; }
    }

    public string Snippet
    {
        get { return _snippet; }
        set { _snippet = value; }
    }

    public string Hint
    {
        get { return _hint; }
        set { _hint = value; }
    }

    /// <summary>
    /// Prefers the installed updater, installing it if absent, then the entry assembly, then a
    /// fixed file name under the base directory.
    /// </summary>
    public static string GetExecutablePath()
    {
        string updaterPath = UpdateLocator.FindInstalledUpdater() ?? UpdateLocator.TryInstallUpdater();
        if (!string.IsNullOrEmpty(updaterPath))
            return updaterPath;

        System.Reflection.Assembly entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
        string location = entryAssembly == null ? null : entryAssembly.Location;
        if (!string.IsNullOrEmpty(location))
            return location;

        return System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, StringTable.Lookup(-1905532187));
    }

    public static bool IsHostedProcess()
    {
        return string.Equals(System.IO.Path.GetFileName(GetExecutablePath()), StringTable.Lookup(-1905525022), StringComparison.OrdinalIgnoreCase);
    }

    public static string[] GetStartupArguments()
    {
        // Extra start argument is passed only when not running as the hosted executable.
        if (!IsHostedProcess())
            return new string[] { StringTable.Lookup(-1905525002) };

        return new string[0];
    }
}

internal sealed class WildcardMatcher
{
    private readonly System.Text.RegularExpressions.Regex _pattern;

    /// <summary>
    /// Translates '*' to any run and '?' to exactly one character; everything else is literal. For
    /// example "*.txt" becomes ^.*\.txt$.
    /// </summary>
    public WildcardMatcher(string wildcard)
    {
        global::System.Text.StringBuilder regex = new global::System.Text.StringBuilder("^");
        // A null wildcard matches only the empty string.
        string pattern = wildcard ?? string.Empty;
        for (int i = 0; i < pattern.Length; i++)
        {
            char ch = pattern[i];
            if (ch == '*')
                regex.Append(".*");
            else if (ch == '?')
                regex.Append('.');
            else
                regex.Append(global::System.Text.RegularExpressions.Regex.Escape(ch.ToString()));
        }
        regex.Append('$');
        // Anchored at both ends, so the whole value must match; case is ignored using the
        // invariant culture.
        _pattern = new global::System.Text.RegularExpressions.Regex(regex.ToString(), global::System.Text.RegularExpressions.RegexOptions.IgnoreCase | global::System.Text.RegularExpressions.RegexOptions.CultureInvariant);
    }

    public bool IsMatch(string value)
    {
        // Null never matches, even for "*".
        return value != null && _pattern.IsMatch(value);
    }
}

internal static class McpBridgeHost
{
    private static global::Mcp.Bridge.BridgeDiscovery _discovery;

    /// <summary>
    /// Created lazily and not thread-safe; concurrent first calls may build two discovery
    /// instances.
    /// </summary>
    private static global::Mcp.Bridge.BridgeDiscovery GetDiscovery()
    {
        return _discovery ?? (_discovery = new global::Mcp.Bridge.BridgeDiscovery(McpEnvironment.Host));
    }

    public static string GetToken()
    {
        return GetDiscovery().Token;
    }

    // Registers the live listener in the discovery file (the URL of the tool controller, whose routes
    // the proxy posts to) and refreshes the tool cache.
    public static void PublishDiscoveryFile()
    {
        // Port falls back to 0 when the HTTP server has no port yet.
        GetDiscovery().WriteDiscoveryFile(RalroRel.HttpServer.HttpServer.Port.GetValueOrDefault(), RalroRel.HttpServer.HttpServer.Url + "/McpHttpController", StringTable.Lookup(-1905539755), null);
        GetDiscovery().WriteToolsCache((global::Mcp.Bridge.IMcpToolSet)McpToolSet.Instance);
    }

    public static void DeleteDiscoveryFile()
    {
        GetDiscovery().DeleteDiscoveryFile();
    }

    // Rotates the bearer token and republishes the discovery file.
    public static void RotateToken()
    {
        GetDiscovery().RotateToken();
        PublishDiscoveryFile();
    }

    public static bool IsRequestAuthorized(RalroRel.HttpServer.HttpRequestArgs request)
    {
        // Header name compared case-insensitively; a missing header is unauthorised.
        var header = System.Linq.Enumerable.FirstOrDefault<RalroRel.HttpServer.HttpHeader>(request.Request.Headers, h => string.Equals(h.Name, "X-Dalmelio-Token", StringComparison.OrdinalIgnoreCase));
        return header != null && GetDiscovery().IsAuthorized(header.Value);
    }

    public static void WriteJson(RalroRel.HttpServer.HttpRequestArgs request, object value)
    {
        // A string is taken as already-serialised JSON and sent as is; anything else is serialised
        // with indentation.
        string json = value as string ?? Newtonsoft.Json.JsonConvert.SerializeObject(value, Newtonsoft.Json.Formatting.Indented);
        request.Response.WriteString(json, "application/json");
    }

    public static void WriteError(RalroRel.HttpServer.HttpRequestArgs request, string code, string message)
    {
        var envelope = global::Mcp.Bridge.McpEnvelope.Fail(code, message);
        WriteJson(request, envelope.ToString());
    }
}
