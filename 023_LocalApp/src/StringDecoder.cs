// Stand-in for the product's hidden string table (its data is not in the tree): returns a placeholder made from the id.
using System.Globalization;

internal static class StringDecoder
{
    public static string GetString(int id)
    {
        return "StringDecoder#" + id.ToString(CultureInfo.InvariantCulture);
    }
}
