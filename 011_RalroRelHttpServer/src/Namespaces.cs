// Namespaces of the RalroRel library that callers import without using any of their types.
// A namespace reaches other assemblies only through a type declared in it, so each one holds
// an internal marker type.

namespace RalroRel.CFL
{
    internal static class NamespaceMarker
    {
    }
}

namespace RalroRel.Helpers
{
    internal static class NamespaceMarker
    {
    }
}

namespace RalroRel.Http
{
    internal static class NamespaceMarker
    {
    }
}

namespace RalroRel.Models
{
    internal static class NamespaceMarker
    {
    }
}

namespace RalroRel.Storages
{
    internal static class NamespaceMarker
    {
    }
}

namespace RalroRel.Storages.OwnCloudApi
{
    internal static class NamespaceMarker
    {
    }
}
