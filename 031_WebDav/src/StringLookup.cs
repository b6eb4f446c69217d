// Stand-in for the product's hidden string table (its data is not in the tree): returns a placeholder made from the id.
using System.Globalization;

internal static class StringLookup
{
    public static string ei(int id)
    {
        return "sl#" + id.ToString(CultureInfo.InvariantCulture);
    }
}
