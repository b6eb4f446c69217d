namespace DalmeLio.Core.MvvmLight
{
    /// <summary>
    /// Empty class that keeps this namespace declared in the assembly.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Core.Dialogs
{
    internal static class NamespaceMarker
    {
    }
}
