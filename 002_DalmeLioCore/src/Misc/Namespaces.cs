namespace DalmeLio.Base.Common.Extensions
{
    /// <summary>
    /// Empty class, so the namespace exists and using directives for it compile.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Core.Models.Notifications.Settings
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Core.Services.Cache
{
    internal static class NamespaceMarker
    {
    }
}

namespace DalmeLio.Core.Exceptions
{
    internal static class NamespaceMarker
    {
    }
}
