/*
 * Supplies the item's context menu entries: a single clear-selection entry in multi-checked
 * selection mode, and nothing otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.CommandWpf;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Browser.Item
{
    public partial class BrowserItemViewModel
    {
        IEnumerable<MenuItem> ContextMenuItems
        {
            get
            {
                // yield break gives an empty sequence, not null, so callers can enumerate it in
                // every other mode.
                if (BrowserControlViewModel.ItemSelectionMode != Browser.ItemSelectionMode.MultiChecked) yield break;

                yield return NeatView.Misc.MenuItemFactory.Create(Localization.Current["Browser_ClearSelection"], UncheckAllCommand, FlatIcon.Get("ToolbarClear"));
            }
        }
    }
}
