/*
 * Extension that reads the default value of each subkey in a fixed list, in order. It returns an
 * AppInfo for the first non-empty value whose parsing succeeds, or null when none does.
 */
using System;
using Microsoft.Win32;

namespace LocalApp.Utils
{
  public static class AppInfoHelper
  {
    public static AppInfo GetAppExePath(this RegistryKey appKey)
    {
      const string defaultValueKey = @"shell\open\command";
      const string subKeyText = @"\command";
      const string runValueKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\KindMap";
      const string applicationKey = @"Applications";
      var subkeys = new[] {defaultValueKey, subKeyText, runValueKey, applicationKey};
      foreach(var subKeyName in subkeys)
      {
        using(var subKey = appKey.OpenSubKey($@"{subKeyName}\"))
        {
          // A missing subkey or value gives null, and the next subkey is tried.
          var exePath = subKey?.GetValue(null)?.ToString();
          if(String.IsNullOrEmpty(exePath))
            continue;
          try
          {
            return new AppInfo(exePath);
          }
          catch
          {
            // ignored
          }
        }
      }
      return null;
    }
  }
}
