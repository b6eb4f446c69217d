// Stand-in for the product's hidden string table: its decoder (ResourceStrings.cs) has no data in
// the tree, so it is left out of the build and this returns a placeholder made from the id.
using System.Globalization;

static partial class ResourceStrings
{
    internal static string Lookup(int id)
    {
        return "ResourceStrings#" + id.ToString(CultureInfo.InvariantCulture);
    }
}
