using System.Windows.Controls;

namespace NeatView.Misc
{
    /// <summary>
    /// A line between groups of menu items (e.g. sort-by and sort-direction).
    /// </summary>
    public class GridSeparator : Separator
    {
    }
}
