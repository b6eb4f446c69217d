// Stand-in for the product's hidden string table (its data is not in the tree): returns a placeholder made from the id.
using System.Globalization;

internal static class StringResolver
{
    public static string Lookup(int id)
    {
        return "StringResolver#" + id.ToString(CultureInfo.InvariantCulture);
    }
}
