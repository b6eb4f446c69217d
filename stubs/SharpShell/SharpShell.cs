// Stand-in for SharpShell (the Windows Explorer shell-extension host library, not served here):
// only the members DalmeLio's context menu uses. Explorer, which fills in the selection and shows
// the menu, is not rebuilt: a host (or a test) sets SelectedItemPaths/FolderPath and asks for the menu.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SharpShell.Attributes
{
    public enum AssociationType
    {
        AllFilesAndFolders,
        DirectoryBackground
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType associationType)
        {
            AssociationType = associationType;
        }

        public AssociationType AssociationType { get; }
    }
}

namespace SharpShell.SharpContextMenu
{
    public abstract class SharpContextMenu
    {
        /// <summary>
        /// The items the menu is opened on (empty on a folder background).
        /// </summary>
        public IEnumerable<string> SelectedItemPaths { get; set; } = Enumerable.Empty<string>();

        /// <summary>
        /// The folder whose background the menu is opened on, else null.
        /// </summary>
        public string FolderPath { get; set; }

        protected abstract bool CanShowMenu();

        protected abstract ContextMenuStrip CreateMenu();

        /// <summary>
        /// What the host does when Explorer opens a context menu: the menu, or null when the
        /// extension shows none.
        /// </summary>
        public ContextMenuStrip GetMenu()
        {
            return CanShowMenu() ? CreateMenu() : null;
        }
    }
}
