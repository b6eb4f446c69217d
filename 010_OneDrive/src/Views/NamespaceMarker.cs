// OneDrive.Views holds no views of its own: the add-account wizard's default OAuth page serves
// OneDrive. Api.cs imports the namespace, which exists only through a type declared in it.
namespace OneDrive.Views
{
    internal static class NamespaceMarker
    {
    }
}
