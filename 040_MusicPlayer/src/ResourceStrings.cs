// Stand-in for the product's hidden string table (its data is not in the tree): returns a placeholder made from the id.
using System.Globalization;

internal static class ResourceStrings
{
    public static string DecodeString(int id)
    {
        return "ResourceStrings#" + id.ToString(CultureInfo.InvariantCulture);
    }
}
