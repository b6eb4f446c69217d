// Stand-in for the product's hidden string table: its decoder (StringDecryptor.cs) has no data in
// the tree, so it is left out of the build and this returns a placeholder made from the id.
using System.Globalization;

internal static partial class StringDecryptor
{
    internal static string GetString(int id)
    {
        return "StringDecryptor#" + id.ToString(CultureInfo.InvariantCulture);
    }
}
