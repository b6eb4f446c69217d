// Stand-in for the product's hidden string table (its data is not in the tree): returns a placeholder made from the id.
using System.Globalization;

namespace DalmeLio.Core.Misc
{
    public static class ObfManager
    {
        public static string Text(int id)
        {
            return "ObfManager#" + id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
