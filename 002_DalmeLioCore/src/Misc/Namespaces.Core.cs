// Namespaces of DalmeLio.Core that callers import without using any of their types (038, 041,
// 010). A namespace reaches other assemblies only through a type declared in it, so each one
// holds an internal marker type.

namespace DalmeLio.Core.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Core.Enums
{
    internal static class NamespaceMarker
    {
    }
}
