namespace DalmeLio.Core.Base
{
    /// <summary>
    /// Fixed names of the program's installation and its Windows registrations (file and URL
    /// associations under HKCU, shell\open commands, the default-apps capabilities).
    /// </summary>
    public static class AppConstants
    {
        /// <summary>The update stub the installer puts in the installation folder (it starts the newest version).</summary>
        public const string UpdateExeShortcutName = "DalmeLio.exe";

        public static class AppPaths
        {
            /// <summary>The installation folder under %LOCALAPPDATA%, and the name the program registers under.</summary>
            public const string CompanyName = "DalmeLio";
            public const string ExeName = "DalmeLio.exe";
            public const string ExeNameWithoutExt = "DalmeLio";
        }

        public static class NetworkSchemes
        {
            public const string FTP = "ftp";
            public const string FTPS = "ftps";
            public const string FTPES = "ftpes";
            public const string SFTP = "sftp";
            public const string RootPath = "/";
        }

        public static class AssociationFileExtensions
        {
            /// <summary>The file types the built-in apps open (text, documents, images, media, archives).</summary>
            public static readonly string[] All =
            {
                ".txt", ".log", ".md", ".json", ".xml", ".csv", ".pdf",
                ".png", ".jpg", ".jpeg", ".gif", ".bmp",
                ".mp3", ".wav", ".mp4", ".mkv", ".zip"
            };
        }

        public static class Associations
        {
            public const string ClassesRegistryPath = @"Software\Classes";
            public const string ClassesRegistryPrefix = @"Software\Classes\";

            /// <summary>Prefix of the program's class key of a file type: "DalmeLio." + extension without its dot.</summary>
            public const string DotPrefix = "DalmeLio.";

            public const string DefaultIconKeyName = "DefaultIcon";
            public const string ShellOpenCommandKeyName = @"shell\open\command";
            public const string ShellOpenCommandSuffix = @"\shell\open\command";

            /// <summary>Ends the quoted executable of an icon path: the first icon of the file.</summary>
            public const string IconIndexSuffix = "\",0";

            /// <summary>The key under an extension that lists the class keys offered in "Open with".</summary>
            public const string OpenWithListCommand = @"\OpenWithProgids";

            public const string ApplicationRegistryPath = @"Software\Classes\Applications";
            public const string ApplicationKeyPath = @"Software\Classes\Applications\DalmeLio.exe";
            public const string FriendlyAppNameValueName = "FriendlyAppName";
            public const string SupportedTypesKeyName = "SupportedTypes";

            public const string RegisteredApplicationsRegistryPath = @"Software\RegisteredApplications";
            public const string CapabilitiesRegistryPath = @"Software\DalmeLio\Capabilities";
            public const string ApplicationNameValueName = "ApplicationName";
            public const string ApplicationDescriptionValueName = "ApplicationDescription";
            public const string ApplicationIconValueName = "ApplicationIcon";
            public const string ApplicationDescription = "DalmeLio file manager";
            public const string FileAssociationsKeyName = "FileAssociations";
            public const string UrlAssociationsKeyName = "UrlAssociations";

            public const string ProtocolProgId = "DalmeLio.Url";
            public const string ProtocolFriendlyName = "DalmeLio URL";
            public const string UrlProtocolValueName = "URL Protocol";
            public const string UrlProtocolDescriptionPrefix = "URL:";
            public const string UrlProtocolDescriptionSuffix = " Protocol";

            /// <summary>Follows the upper-cased extension when Windows knows no name for the type ("LOG File").</summary>
            public const string FallbackDocumentDescription = " File";
        }
    }
}
