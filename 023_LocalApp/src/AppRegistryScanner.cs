/*
 * Collects, once and at construction, the programs the Windows registry links to one file-type
 * key. The constructor stores the key name and reads at once, first from the per-user
 * SystemFileAssociations entry and then from the HKEY_CLASSES_ROOT entry. Each key that exists is
 * searched for OpenWithProgids, OpenWithList and shell subkeys. ProgIDs fill the list returned by
 * GetShellApps, OpenWithList entries fill GetRegisteredApps, and the shell default sets the
 * primary app. The getters hand out the same list instances that the scan filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using LocalApp.Utils;

internal sealed class AppRegistryScanner
{
    private readonly string _pathRegistryKey;
    private readonly List<AppInfo> _apps;
    private readonly List<AppInfo> _allApps;
    private AppInfo _primaryApp;

    public AppRegistryScanner(string registryKey)
    {
        _pathRegistryKey = registryKey;
        _apps = new List<AppInfo>();
        _allApps = new List<AppInfo>();

        ReadApps();
    }

    public List<AppInfo> GetRegisteredApps()
    {
        return _apps;
    }

    public List<AppInfo> GetShellApps()
    {
        return _allApps;
    }

    public AppInfo GetPrimaryApp()
    {
        return _primaryApp;
    }

    private void SetPrimaryApp(AppInfo app)
    {
        _primaryApp = app;
    }

    private void ReadApps()
    {
        // The ClassesRoot key is read second, so its shell default replaces any primary app taken
        // from the per-user key whenever both name an existing class key.
        using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Classes\SystemFileAssociations\" + _pathRegistryKey))
        {
            if (key != null)
            {
                ReadAppsFromKey(key);
            }
        }

        using (var key = Registry.ClassesRoot.OpenSubKey(_pathRegistryKey))
        {
            if (key != null)
            {
                ReadAppsFromKey(key);
            }
        }
    }

    private void ReadAppsFromKey(RegistryKey key)
    {
        using (var subKey = key.OpenSubKey("OpenWithProgids"))
        {
            if (subKey != null)
            {
                ReadAppsFromOpenWithProgIds(subKey);
            }
        }

        using (var subKey = key.OpenSubKey("OpenWithList"))
        {
            if (subKey != null)
            {
                ReadAppsFromOpenWithList(subKey);
            }
        }

        using (var subKey = key.OpenSubKey("shell"))
        {
            if (subKey != null)
            {
                ReadAppsFromShell(subKey);
            }
        }
    }

    private void ReadAppsFromShell(RegistryKey key)
    {
        // The default value of the shell key is a class name under ClassesRoot. An empty or
        // missing value, or a class key that does not exist, leaves the primary app unchanged.
        var value = key.GetValue("")?.ToString();
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        using (var defaultKey = Registry.ClassesRoot.OpenSubKey(value))
        {
            if (defaultKey == null)
            {
                return;
            }

            var primaryApp = AppInfoHelper.GetAppExePath(defaultKey);
            SetPrimaryApp(primaryApp);
        }
    }

    private void ReadAppsFromOpenWithList(RegistryKey key)
    {
        // OpenWithList may list apps as subkeys or as values. With no subkeys, every value except
        // MRUList is read as an app name, so values a="notepad.exe" and MRUList="a" give
        // ["notepad.exe"].
        var subKeys = key.GetSubKeyNames().ToList();
        if (subKeys.Count <= 0)
        {
            subKeys = new List<string>();
            foreach (var valueName in key.GetValueNames())
            {
                if (valueName == "MRUList")
                    continue;
                subKeys.Add(key.GetValue(valueName).ToString());
            }
        }

        foreach (var rawAppName in subKeys)
        {
            // Names with no Applications key fall back to RegistryPathCache. Unknown names are
            // skipped, and an AppInfo constructor that throws is swallowed, so one bad entry does
            // not end the scan.
            using (var openCommand = Registry.ClassesRoot.OpenSubKey(@"Applications\" + rawAppName))
            {
                if (openCommand == null)
                {
                    var appFilename = RegistryPathCache.GetPath(rawAppName);
                    if (appFilename == null)
                    {
                        continue;
                    }

                    try
                    {
                        _apps.AddIfNotNull(new AppInfo(appFilename));
                    }
                    catch
                    {
                    }

                    continue;
                }

                _apps.AddIfNotNull(openCommand.GetAppExePath());
            }
        }
    }

    private void ReadAppsFromOpenWithProgIds(RegistryKey key)
    {
        // Each value name in OpenWithProgids is a ProgID opened under ClassesRoot, and ProgIDs
        // with no key are skipped.
        foreach (var name in key.GetValueNames().ToList())
        {
            using (var withId = Registry.ClassesRoot.OpenSubKey(name))
            {
                if (withId == null)
                {
                    continue;
                }

                _allApps.AddIfNotNull(withId.GetAppExePath());
            }
        }
    }
}
