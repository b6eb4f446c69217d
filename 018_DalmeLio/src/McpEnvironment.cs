/*
 * Supplies the MCP bridge with its host facts: enable flags, data directory, app version, error
 * logging and a way to run work on the UI thread. Flags come from environment variables, test mode
 * and the saved SettingsMcp, with settings failures falling back to defaults. The McpHostAdapter
 * exposed as Host reads them anew on each property access.
 */
using Autofac;
using System.Windows;
using DalmeLio.Core.Base;
using DalmeLio.Models;
using Mcp.Bridge;

internal static class McpEnvironment
{
    public static readonly IMcpHost Host = new McpHostAdapter();

    public static bool Enabled
    {
        get
        {
            // In a test run, or with DALMELIO_MCP_ENABLED set to exactly "1", the bridge is on
            // whatever the settings say.
            return IsTestRun()
                   || GetSettings().Enabled;
        }
    }

    public static bool IsTestRun()
    {
        if (Global.IsTestMode)
            return true;

        // Only the exact string 1 counts; values such as "true" leave this override off.
        return Environment.GetEnvironmentVariable("DALMELIO_MCP_ENABLED") == "1";
    }

    public static bool WriteEnabled
    {
        get
        {
            // DALMELIO_MCP_WRITE_ENABLED set to "1" turns on writes regardless of the saved setting.
            return IsWriteOverrideSet()
                   || GetSettings().WriteEnabled;
        }
    }

    public static bool IsWriteOverrideSet()
    {
        return Environment.GetEnvironmentVariable("DALMELIO_MCP_WRITE_ENABLED") == "1";
    }

    public static bool AllowLocalFiles
    {
        get { return GetSettings().AllowLocalFiles; }
    }

    public static bool IsAutomationEnabled()
    {
        return IsTestRun();
    }

    private static SettingsMcp GetSettings()
    {
        try
        {
            // A resolve failure or a null settings object both give a fresh SettingsMcp, so the
            // flags then take its default values.
            return ContainerService.GetContainer().Resolve<ISettingsService>().GetSettings<SettingsMcp>() ?? new SettingsMcp();
        }
        catch (Exception)
        {
            return new SettingsMcp();
        }
    }

    /// <summary>
    /// Root application data directory containing DalmeLio data.
    /// </summary>
    public static string GetDataDirectory()
    {
        try
        {
            return AppInfoProvider.Instance.DataDir;
        }
        catch (Exception)
        {
            // Falls back to LocalApplicationData\DalmeLio when app info is unavailable.
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "DalmeLio");
        }
    }

    public static string GetDataSubDirectory()
    {
        // Builds on GetDataDirectory, so the logs folder follows its fallback path too.
        return Path.Combine(GetDataDirectory(), "logs");
    }

    public static string GetAppVersion()
    {
        try
        {
            return AppInfoProvider.Instance.Version;
        }
        catch (Exception)
        {
            return "unknown";
        }
    }

    public static async Task<T> RunOnUiThreadAsync<T>(Func<Task<T>> action)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null)
            return await action();

        // InvokeAsync yields an operation whose result is the Task returned by action; the first
        // await gets that Task and the second waits for its value. Without a dispatcher the action
        // runs on the calling thread.
        return await await dispatcher.InvokeAsync(action);
    }

    private sealed class McpHostAdapter : IMcpHost
    {
        public string DataDir => McpEnvironment.GetDataDirectory();

        public string AppVersion => McpEnvironment.GetAppVersion();

        public string ServerName => "DalmeLio";

        public bool Enabled => McpEnvironment.Enabled;

        public bool WriteEnabled => McpEnvironment.WriteEnabled;

        public bool AutomationEnabled => McpEnvironment.IsAutomationEnabled();

        public void Log(string message, Exception ex = null)
        {
            // A null exception is replaced by one carrying the message, so the log always gets at
            // least one type and message block.
            ErrorLogger.WriteErrorLog(message, ex ?? new Exception(message));
        }
    }
}
