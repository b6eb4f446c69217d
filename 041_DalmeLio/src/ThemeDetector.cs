/*
 * Reports whether a count value under a fixed subkey of the current user's registry is above zero.
 */
using System;
using Microsoft.Win32;

public static class ThemeDetector
{
    public static bool IsLightThemeEnabled()
    {
        try
        {
            using RegistryKey hklm = RegistryKey.OpenBaseKey(
                RegistryHive.CurrentUser,
                Environment.Is64BitOperatingSystem
                    ? RegistryView.Registry64
                    : RegistryView.Registry32);

            using RegistryKey key = hklm.OpenSubKey(@"Software\CalvoTec");

            // A missing subkey or value gives false.
            object value = key?.GetValue("ClientsRegistered");
            if (value is null)
            {
                return false;
            }

            // A value that is not a boxed int throws on this cast and, like any registry error,
            // ends in the catch, which returns true.
            return (int)value > 0;
        }
        catch (Exception)
        {
            return true;
        }
    }
}
