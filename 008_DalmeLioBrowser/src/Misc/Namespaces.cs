// Namespaces that files of this part import but that hold none of the types they use. Each marker
// only makes its namespace exist.

namespace DalmeLio.Browser.Messages
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Browser.Panel.File
{
    internal static class NamespaceMarker
    {
    }
}

// Namespaces that other parts import from this one (apps, providers, the exe) and that hold none
// of the types they use.

namespace DalmeLio.Browser.UI
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Browser.UI.Tabs.DualPanel
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Browser.Cache
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Browser.FileSystem
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Browser.Common
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Browser.Dialogs
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Browser.Services.MediaViewer
{
    internal static class NamespaceMarker
    {
    }
}
