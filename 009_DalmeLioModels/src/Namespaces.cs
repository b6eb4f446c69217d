// Namespaces that callers import but that hold none of the types they use (left from other
// versions of the program). Each marker only makes its namespace exist.

namespace DalmeLio.Models.Backup.Interfaces
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Models.Transfers
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Models.Transfers.Interfaces
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Models.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Models.Models
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Models.Settings
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Models.FolderNotification.BackgroundService
{
    internal static class NamespaceMarker
    {
    }
}
