/*
 * Registers and removes per-user Windows shell associations that send a set of file extensions and
 * the FTP-family URL schemes to the executable under the local application data folder. All writes
 * go under HKEY_CURRENT_USER. Per-extension class keys and a ProgId hold the icon and open
 * command, and an application key lists the supported types. A Capabilities key, listed under
 * RegisteredApplications, maps extensions and schemes back to those keys. Each completed register
 * or unregister call ends with SHChangeNotify, and the Try variants discard exceptions.
 */
using DalmeLio.Core.Base;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

public static class ShellAssociations
{
    /// <summary>
    /// These values are passed unchanged to AssocQueryString and SHChangeNotify.
    /// FriendlyNameBufferSize is the character capacity offered for the friendly document name.
    /// </summary>
    private const int AssocFlagNoTruncate = 32;
    private const int AssocStrFriendlyDocName = 3;
    private const int ShellChangeAssociations = 134217728;
    private const int ShellChangeFlagIdList = 0;
    private const uint FriendlyNameBufferSize = 512;

    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
    private static extern int AssocQueryString(int flags, int type, string pszAssoc, string pszExtra, StringBuilder pszOut, ref uint pcchOut);

    [DllImport("shell32.dll")]
    private static extern void SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

    private static readonly string[] ProtocolSchemes =
    {
        AppConstants.NetworkSchemes.FTP,
        AppConstants.NetworkSchemes.FTPS,
        AppConstants.NetworkSchemes.FTPES,
        AppConstants.NetworkSchemes.SFTP
    };

    private static readonly string[] FileExtensions = AppConstants.AssociationFileExtensions.All;

    /// <summary>
    /// Only the seventh entry of FileExtensions is inspected. Registration is reported when the
    /// shell open command key of its class key has a string default value.
    /// </summary>
    public static bool IsRegistered()
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AppConstants.Associations.ClassesRegistryPrefix + ToRegistryExtensionKey(FileExtensions[6]) + AppConstants.Associations.ShellOpenCommandSuffix))
        {
            return key?.GetValue(null) is string;
        }
    }

    public static void SetRegistered(bool enabled)
    {
        if (enabled)
        {
            RegisterFileAssociations();
            return;
        }

        UnregisterFileAssociations();
    }

    /// <summary>
    /// Writes nothing when the executable is not installed. Otherwise it writes in three steps: the
    /// class keys for each extension, the application key with its supported types, then the
    /// Capabilities file-association map. The shell is notified last.
    /// </summary>
    public static void RegisterFileAssociations()
    {
        string executable = GetInstalledExecutable();
        if (executable == null)
        {
            return;
        }

        // Both the executable and %1 are quoted so that paths containing spaces reach the program
        // as single arguments.
        string openCommand = $"\"{executable}\" \"%1\"";
        string iconPath = $"\"{executable}{AppConstants.Associations.IconIndexSuffix}";

        using (RegistryKey root = Registry.CurrentUser.CreateSubKey(AppConstants.Associations.ClassesRegistryPath))
        {
            foreach (string extension in FileExtensions)
            {
                string subKeyName = ToRegistryExtensionKey(extension);
                using (RegistryKey extensionKey = root.CreateSubKey(subKeyName))
                {
                    extensionKey.SetValue(null, GetExtensionDescription(extension));

                    using (RegistryKey defaultIconKey = extensionKey.CreateSubKey(AppConstants.Associations.DefaultIconKeyName))
                    {
                        defaultIconKey.SetValue(null, iconPath);
                    }

                    using (RegistryKey shellOpenCommand = extensionKey.CreateSubKey(AppConstants.Associations.ShellOpenCommandKeyName))
                    {
                        shellOpenCommand.SetValue(null, openCommand);
                    }
                }

                using (RegistryKey applicationAssociation = root.CreateSubKey($"{extension}{AppConstants.Associations.OpenWithListCommand}"))
                {
                    // Adds the class key name as an empty value of kind None under the extension's
                    // OpenWithListCommand subkey.
                    applicationAssociation.SetValue(subKeyName, Array.Empty<byte>(), RegistryValueKind.None);
                }
            }
        }

        using (RegistryKey applicationKey = Registry.CurrentUser.CreateSubKey(AppConstants.Associations.ApplicationKeyPath))
        {
            applicationKey.SetValue(AppConstants.Associations.FriendlyAppNameValueName, AppConstants.AppPaths.CompanyName);

            using (RegistryKey shellOpenCommand = applicationKey.CreateSubKey(AppConstants.Associations.ShellOpenCommandKeyName))
            {
                shellOpenCommand.SetValue(null, openCommand);
            }

            using (RegistryKey supportedTypes = applicationKey.CreateSubKey(AppConstants.Associations.SupportedTypesKeyName))
            {
                foreach (string extension in FileExtensions)
                {
                    // Supported types are stored as value names with empty string data.
                    supportedTypes.SetValue(extension, string.Empty);
                }
            }
        }

        using (RegistryKey fileAssociations = RegisterApplication(iconPath, AppConstants.Associations.FileAssociationsKeyName))
        {
            foreach (string extension in FileExtensions)
            {
                fileAssociations.SetValue(extension, ToRegistryExtensionKey(extension));
            }
        }

        RefreshShellAssociations();
    }

    /// <summary>
    /// Removes each extension's class key and its value under the OpenWithListCommand subkey, then
    /// the application key and the file-association capabilities. Missing keys and values are
    /// ignored because each delete passes false.
    /// </summary>
    public static void UnregisterFileAssociations()
    {
        using (RegistryKey root = Registry.CurrentUser.OpenSubKey(AppConstants.Associations.ClassesRegistryPath, true))
        {
            if (root != null)
            {
                foreach (string extension in FileExtensions)
                {
                    root.DeleteSubKeyTree(ToRegistryExtensionKey(extension), false);

                    using (RegistryKey applicationAssociation = root.OpenSubKey($"{extension}{AppConstants.Associations.OpenWithListCommand}", true))
                    {
                        applicationAssociation?.DeleteValue(ToRegistryExtensionKey(extension), false);
                    }
                }
            }
        }

        Registry.CurrentUser.DeleteSubKeyTree(AppConstants.Associations.ApplicationKeyPath, false);
        UnregisterApplication(AppConstants.Associations.FileAssociationsKeyName);
        RefreshShellAssociations();
    }

    public static void SetProtocolRegistered(bool enabled)
    {
        if (enabled)
        {
            RegisterProtocolHandlers();
            return;
        }

        UnregisterProtocolHandlers();
    }

    /// <summary>
    /// Creates the ProgId and one key per scheme, each marked as a URL handler by the empty
    /// UrlProtocolValueName value. It then maps every scheme to the ProgId in the Capabilities
    /// URL-association key.
    /// </summary>
    public static void RegisterProtocolHandlers()
    {
        string executable = GetInstalledExecutable();
        if (executable == null)
        {
            return;
        }

        string openCommand = $"\"{executable}\" \"%1\"";
        string iconPath = $"\"{executable}{AppConstants.Associations.IconIndexSuffix}";

        using (RegistryKey root = Registry.CurrentUser.CreateSubKey(AppConstants.Associations.ClassesRegistryPath))
        {
            using (RegistryKey progIdKey = root.CreateSubKey(AppConstants.Associations.ProtocolProgId))
            {
                RegisterUrlAssociation(progIdKey, AppConstants.Associations.ProtocolFriendlyName, openCommand, iconPath);
            }

            foreach (string scheme in ProtocolSchemes)
            {
                using (RegistryKey schemeKey = root.CreateSubKey(scheme))
                {
                    // The description places the scheme text, upper-cased, between
                    // UrlProtocolDescriptionPrefix and UrlProtocolDescriptionSuffix.
                    RegisterUrlAssociation(schemeKey, AppConstants.Associations.UrlProtocolDescriptionPrefix + scheme.ToUpperInvariant() + AppConstants.Associations.UrlProtocolDescriptionSuffix, openCommand, iconPath);
                }
            }
        }

        using (RegistryKey urlAssociations = RegisterApplication(iconPath, AppConstants.Associations.UrlAssociationsKeyName))
        {
            foreach (string scheme in ProtocolSchemes)
            {
                urlAssociations.SetValue(scheme, AppConstants.Associations.ProtocolProgId);
            }
        }

        RefreshShellAssociations();
    }

    public static void UnregisterProtocolHandlers()
    {
        using (RegistryKey root = Registry.CurrentUser.OpenSubKey(AppConstants.Associations.ClassesRegistryPath, true))
        {
            if (root != null)
            {
                root.DeleteSubKeyTree(AppConstants.Associations.ProtocolProgId, false);

                // A scheme key is deleted only when its open command contains the executable name,
                // compared case-insensitively. A handler another program registered for the same
                // scheme is therefore left in place. The command key is opened read-only and
                // disposed before the deletion.
                foreach (string scheme in ProtocolSchemes)
                {
                    string command;
                    bool hasApplicationHandler;
                    using (RegistryKey commandKey = root.OpenSubKey(scheme + AppConstants.Associations.ShellOpenCommandSuffix))
                    {
                        command = commandKey?.GetValue(null) as string;
                        hasApplicationHandler = command != null && command.IndexOf(AppConstants.AppPaths.ExeNameWithoutExt, StringComparison.OrdinalIgnoreCase) >= 0;
                    }

                    if (hasApplicationHandler)
                    {
                        root.DeleteSubKeyTree(scheme, false);
                    }
                }
            }
        }

        UnregisterApplication(AppConstants.Associations.UrlAssociationsKeyName);
        RefreshShellAssociations();
    }

    public static void TryRegisterFileAssociations()
    {
        try
        {
            RegisterFileAssociations();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Each unregistration runs in its own try block, so a failure while removing file associations
    /// does not stop the protocol handlers from being removed.
    /// </summary>
    public static void TryUnregisterAll()
    {
        try
        {
            UnregisterFileAssociations();
        }
        catch
        {
        }

        try
        {
            UnregisterProtocolHandlers();
        }
        catch
        {
        }
    }

    private static void RegisterUrlAssociation(RegistryKey key, string friendlyName, string command, string iconPath)
    {
        key.SetValue(null, friendlyName);
        key.SetValue(AppConstants.Associations.UrlProtocolValueName, string.Empty);

        using (RegistryKey defaultIconKey = key.CreateSubKey(AppConstants.Associations.DefaultIconKeyName))
        {
            defaultIconKey.SetValue(null, iconPath);
        }

        using (RegistryKey commandKey = key.CreateSubKey(AppConstants.Associations.ShellOpenCommandKeyName))
        {
            commandKey.SetValue(null, command);
        }
    }

    /// <summary>
    /// Points the RegisteredApplications entry for CompanyName at the Capabilities path and fills
    /// in the name, description and icon. It returns the requested associations subkey open for
    /// writing, which the caller owns and must dispose.
    /// </summary>
    private static RegistryKey RegisterApplication(string iconPath, string associationsKeyName)
    {
        using (RegistryKey registeredApplications = Registry.CurrentUser.CreateSubKey(AppConstants.Associations.RegisteredApplicationsRegistryPath))
        {
            registeredApplications.SetValue(AppConstants.AppPaths.CompanyName, AppConstants.Associations.CapabilitiesRegistryPath);
        }

        using (RegistryKey capabilitiesKey = Registry.CurrentUser.CreateSubKey(AppConstants.Associations.CapabilitiesRegistryPath))
        {
            capabilitiesKey.SetValue(AppConstants.Associations.ApplicationNameValueName, AppConstants.AppPaths.CompanyName);
            capabilitiesKey.SetValue(AppConstants.Associations.ApplicationDescriptionValueName, AppConstants.Associations.ApplicationDescription);
            capabilitiesKey.SetValue(AppConstants.Associations.ApplicationIconValueName, iconPath);
            return capabilitiesKey.CreateSubKey(associationsKeyName);
        }
    }

    /// <summary>
    /// Capabilities is kept while another associations subkey still exists, so removing file
    /// associations leaves URL associations registered, and the reverse. Once Capabilities is empty
    /// or absent, it is deleted. The application key is deleted too if nothing else is in it, and
    /// the RegisteredApplications value is removed.
    /// </summary>
    private static void UnregisterApplication(string associationsKeyName)
    {
        using (RegistryKey capabilitiesKey = Registry.CurrentUser.OpenSubKey(AppConstants.Associations.CapabilitiesRegistryPath, true))
        {
            if (capabilitiesKey != null)
            {
                capabilitiesKey.DeleteSubKeyTree(associationsKeyName, false);
                if (capabilitiesKey.SubKeyCount > 0)
                {
                    return;
                }
            }
        }

        Registry.CurrentUser.DeleteSubKeyTree(AppConstants.Associations.CapabilitiesRegistryPath, false);

        using (RegistryKey applicationKey = Registry.CurrentUser.OpenSubKey(AppConstants.Associations.ApplicationRegistryPath))
        {
            if (applicationKey != null && applicationKey.SubKeyCount == 0 && applicationKey.ValueCount == 0)
            {
                applicationKey.Close();
                Registry.CurrentUser.DeleteSubKey(AppConstants.Associations.ApplicationRegistryPath, false);
            }
        }

        using (RegistryKey root = Registry.CurrentUser.OpenSubKey(AppConstants.Associations.RegisteredApplicationsRegistryPath, true))
        {
            if (root == null)
            {
                return;
            }

            root.DeleteValue(AppConstants.AppPaths.CompanyName, false);
        }
    }

    private static string ToRegistryExtensionKey(string extension)
    {
        // TrimStart drops every leading dot before DotPrefix is added, so ".abc" and "abc" give
        // the same key name.
        return AppConstants.Associations.DotPrefix + extension.TrimStart('.');
    }

    private static string GetInstalledExecutable()
    {
        // Only this fixed location is checked; null means not installed, and callers then write
        // nothing.
        string executablePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppConstants.AppPaths.CompanyName, AppConstants.AppPaths.ExeName);
        return File.Exists(executablePath) ? executablePath : null;
    }

    private static string GetExtensionDescription(string extension)
    {
        // pcchOut starts as the buffer capacity and is passed by reference into the call.
        uint pcchOut = FriendlyNameBufferSize;
        var stringBuilder = new StringBuilder((int) pcchOut);
        // A return of 0 (S_OK) with non-empty text uses the shell's friendly name. Otherwise the
        // fallback is the upper-cased extension without its dot plus FallbackDocumentDescription,
        // so ".abc" gives "ABC" followed by that suffix.
        if (AssocQueryString(AssocFlagNoTruncate, AssocStrFriendlyDocName, extension, null, stringBuilder, ref pcchOut) == 0 && stringBuilder.Length > 0)
        {
            return stringBuilder.ToString();
        }

        return extension.TrimStart('.').ToUpperInvariant() + AppConstants.Associations.FallbackDocumentDescription;
    }

    private static void RefreshShellAssociations()
    {
        // Sends the association-changed event with no item pointers, so the shell reloads its
        // association data.
        SHChangeNotify(ShellChangeAssociations, ShellChangeFlagIdList, IntPtr.Zero, IntPtr.Zero);
    }
}
