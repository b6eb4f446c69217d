// Names of provider modules that the add-account wizard's licence check (AccountSelectionPageViewModel)
// compares with the assembly or group of the chosen account type. The wizard is their only caller and
// no part of this program carries these namespaces, so they stand here. Modules of this program are
// named as they are built (SFTP: Services/SFTP/SFTP.dll); the others are not part of this program and
// keep their own names, so no module here matches them.

namespace DalmeLio.BoxDrive
{
    public static class DropBoxConstants
    {
        public const string AssemblyName = DalmeLio.Core.Misc.FreePlan.FreeTierModule;
    }
}

namespace DalmeLio.Local
{
    public static class LocalConstants
    {
        /// <summary>Group (GroupAttribute) of the local protocol providers.</summary>
        public const string GroupName = "Local";
    }
}

namespace DalmeLio.MicrosoftFiles
{
    public static class MsFilesConstants
    {
        public const string AssemblyName = "DalmeLio.MicrosoftFiles";
    }
}

namespace DalmeLio.Sftp
{
    public static class SftpConstants
    {
        public const string AssemblyName = "SFTP";
    }
}

namespace DalmeLio.Strato
{
    public static class StratoConstants
    {
        public const string AssemblyName = "DalmeLio.Strato";
    }
}

namespace DalmeLio.Srf
{
    public static class SrfConstants
    {
        public const string AssemblyName = "DalmeLio.Srf";
    }
}
