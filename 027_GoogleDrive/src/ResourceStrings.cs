// Stand-in for the product's hidden string table (its data is not in the tree): returns a placeholder made from the id.
using System.Globalization;

namespace GoogleDrive
{
    internal static class ResourceStrings
    {
        public static string GetString(int id)
        {
            return "rs#" + id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
