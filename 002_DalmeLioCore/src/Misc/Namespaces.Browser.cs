// Namespaces that the browser part (008) imports but that hold none of the types it uses. Each
// marker only makes its namespace exist.

namespace DalmeLio.Core.Item
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Core.ViewModels
{
    internal static class NamespaceMarker
    {
    }
}
