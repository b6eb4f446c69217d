// Stand-in for the product's hidden string table (its data is not in the tree): returns a placeholder made from the id.
using System.Globalization;

internal static class ab
{
    public static string fq(int id)
    {
        return "ab#" + id.ToString(CultureInfo.InvariantCulture);
    }
}
