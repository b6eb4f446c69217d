// Namespaces that callers import but that hold none of the types they use (left from other
// versions of the program). Each marker only makes its namespace exist.

namespace DalmeLio.Requests.HotKey
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Requests.Commands.eTerminal.Aliases
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Requests.Notifications.Shell
{
    internal static class NamespaceMarker
    {
    }
}
