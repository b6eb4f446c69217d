// Stand-in for the product's hidden string table (its data is not in the tree): returns a placeholder made from the id.
using System.Globalization;

internal static class ResourceStringLoader
{
    public static string GetString(int id)
    {
        return "rsl#" + id.ToString(CultureInfo.InvariantCulture);
    }
}
