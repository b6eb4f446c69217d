/*
 * Picks the row style for the recent-files list, giving group-header items their own style and
 * every other item the default one.
 */
using DalmeLio.Dialogs.ViewModels.RecentFiles;
using System.Windows;
using System.Windows.Controls;

namespace DalmeLio.Dialogs.Views.RecentFiles.Converters
{
    public class ListViewItemStyleSelector : StyleSelector
    {
        public Style DefaultItemStyle { get; set; }
        public Style GroupHeaderStyle { get; set; }

        /// <summary>
        /// Only the item's type decides the result; container is ignored. A null item falls to
        /// DefaultItemStyle, and either property returns null if it was never set.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is GroupHeader)
            {
                return GroupHeaderStyle;
            }

            return DefaultItemStyle;
        }
    }
}
