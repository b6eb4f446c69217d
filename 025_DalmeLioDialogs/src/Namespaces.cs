// Namespaces that files of this part import but that hold none of the types they use (left from
// other versions of the program). Each marker only makes its namespace exist (internal, so a
// marker of the same namespace in another assembly does not clash).

namespace DalmeLio.Dialogs.ViewModels.Options
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Dialogs.ViewModels.ModuleGroups
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Core.Dialogs.WebAuthDialog
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Core.Models.Info
{
    internal static class NamespaceMarker
    {
    }
}

namespace NeatView.Thread
{
    internal static class NamespaceMarker
    {
    }
}

namespace NeatView.Interfaces
{
    internal static class NamespaceMarker
    {
    }
}

namespace NeatView.ViewModels.Messages
{
    internal static class NamespaceMarker
    {
    }
}
