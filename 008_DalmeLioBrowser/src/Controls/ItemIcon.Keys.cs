namespace DalmeLio.Browser.Controls
{
    public partial class ItemIcon
    {
        /// <summary>
        /// Folder of the file-type icons among the flat icons; a type icon's key is this plus the
        /// upper-case extension.
        /// </summary>
        private const string IconsFlatIconPath = "Icons/";

        private const string DirectoryIconKey = IconsFlatIconPath + "folder";

        /// <summary>
        /// Icon of a file whose type has no icon of its own.
        /// </summary>
        private const string DefaultIconKey = IconsFlatIconPath + "file";
    }
}
