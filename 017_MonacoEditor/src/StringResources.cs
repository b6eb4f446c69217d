// Stand-in for the product's hidden string table (its data is not in the tree): returns a placeholder made from the id.
using System.Globalization;

namespace MonacoEditor
{
    internal static class StringResources
    {
        public static string GetString(int id)
        {
            return "StringResources#" + id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
