using System.Drawing;

namespace DalmeLio.ShellExtension.Properties
{
    /// <summary>
    /// The menu's images. The part's image files are not in the tree: the system's own icons stand
    /// in for them.
    /// </summary>
    internal static class Resources
    {
        internal static Image logo_icon => SystemIcons.Application.ToBitmap();

        internal static Image download => SystemIcons.Information.ToBitmap();

        internal static Image create => SystemIcons.Question.ToBitmap();

        internal static Image share => SystemIcons.Shield.ToBitmap();

        internal static Image upload => SystemIcons.Exclamation.ToBitmap();
    }
}
