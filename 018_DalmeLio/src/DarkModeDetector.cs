/*
 * Reads a per-user registry value and reports dark mode when that value is a positive integer.
 */
using System;
using Microsoft.Win32;

public static class DarkModeDetector
{
    public static bool IsDarkModeEnabled()
    {
        try
        {
            // The registry view follows the operating system's bitness rather than the bitness of
            // the running process.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser,
                       Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                using (RegistryKey key = baseKey.OpenSubKey(StringTable.Lookup(-1905533551)))
                {
                    object value = key?.GetValue(StringTable.Lookup(-1905533614));
                    if (value == null)
                        return false;

                    return (int)value > 0;
                }
            }
        }
        catch (Exception)
        {
            // Any failure, including a stored value that is not a boxed int, reports dark mode
            // rather than light.
            return true;
        }
    }
}
