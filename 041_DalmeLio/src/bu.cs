// Stand-in for the product's hidden string table (its data is not in the tree): returns a placeholder made from the id.
using System.Globalization;

internal static class bu
{
    public static string mw(int id)
    {
        return "bu#" + id.ToString(CultureInfo.InvariantCulture);
    }
}
