// Stand-in for the product's hidden string table (its data is not in the tree): returns a placeholder made from the id.
// One stand-in serves 018 (Lookup) and 041 (Lookup, GetString), so the same id gives the same string in both halves.
using System.Globalization;

internal static class StringTable
{
    public static string Lookup(int id)
    {
        return "st#" + id.ToString(CultureInfo.InvariantCulture);
    }

    public static string GetString(int id)
    {
        return Lookup(id);
    }
}
