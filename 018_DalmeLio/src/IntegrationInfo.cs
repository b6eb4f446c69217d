/*
 * Holds the display and setup data for one integration entry, including where its config lives,
 * which paths mark it as installed and the instructions shown for it. Logo and InstalledBadge are
 * not stored but computed from LogoName and IsInstalled on every read. The static helpers work out
 * the program's executable path, whether that path names the hosted executable, and which startup
 * arguments follow from that.
 */
using DalmeLio.Core.Localization;
using System;

public sealed class IntegrationInfo
{
    private string _key;
    private string _displayName;
    private McpClientSetupKind _kind;
    private string _configFilePath;
    private string _configRootKey = StringTable.Lookup(-1905525478);
    /// <summary>
    /// The list instance is fixed: callers fill it through InstallMarkerPaths, which has no setter.
    /// </summary>
    private readonly System.Collections.Generic.List<string> _installMarkerPaths = new System.Collections.Generic.List<string>();
    private bool _isInstalled;
    private int _sortOrder;
    private string _logoName = StringTable.Lookup(-1905525459);
    private string _version;
    private string _command;
    private string _link;
    /// <summary>
    /// Filled by callers through Steps in the same way as _installMarkerPaths.
    /// </summary>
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
            // A new 18x18 copy is made on every read, so each read of Logo looks the icon up
            // again.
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
        // TryInstallUpdater runs only when FindInstalledUpdater returns null, so reading this path
        // can install the updater.
        string updaterPath = UpdateLocator.FindInstalledUpdater() ?? UpdateLocator.TryInstallUpdater();
        if (!string.IsNullOrEmpty(updaterPath))
            return updaterPath;

        System.Reflection.Assembly entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
        // GetEntryAssembly is null when there is no managed entry point. An empty Location falls
        // through to the base-directory fallback as well.
        string location = entryAssembly == null ? null : entryAssembly.Location;
        if (!string.IsNullOrEmpty(location))
            return location;

        return System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, StringTable.Lookup(-1905532187));
    }

    public static bool IsHostedProcess()
    {
        // Calls GetExecutablePath on every check, with the same possible updater install, and
        // compares only the file name, ignoring case.
        return string.Equals(System.IO.Path.GetFileName(GetExecutablePath()), StringTable.Lookup(-1905525022), StringComparison.OrdinalIgnoreCase);
    }

    public static string[] GetStartupArguments()
    {
        // Extra start argument is passed only when not running as the hosted executable.
        if (!IsHostedProcess())
            return new string[] { StringTable.Lookup(-1905525002) };

        // The hosted executable gets an empty array rather than null.
        return new string[0];
    }
}
