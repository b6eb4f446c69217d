// Namespaces that other parts import from this one (the apps' LocalWebApp, the dialogs' CLI
// command builder, the exe's TransferDispatcher) and that hold none of the types they use. Each
// marker only makes its namespace exist.

namespace DalmeLio.Transfers.GUI.Misc
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Transfers.GUI.Logs
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Transfers.GUI.Dialogs
{
    internal static class NamespaceMarker
    {
    }
}
