// Stand-in for the product's hidden string table (its data is not in the tree): returns a placeholder made from the id.
using System.Globalization;

internal static class k
{
    public static string bl(int id)
    {
        return "k#" + id.ToString(CultureInfo.InvariantCulture);
    }
}
