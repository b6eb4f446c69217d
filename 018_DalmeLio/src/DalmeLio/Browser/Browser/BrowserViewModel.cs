/*
 * Builds the status bar context menu that switches the browser window between its small, large and
 * details views. Each item uses the window's view-change command with its view as parameter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Browser.Browser
{
    public partial class BrowserViewModel
    {
        IEnumerable<object> StatusbarContextOptionMenu
        {
            get
            {
                var small = NeatView.Misc.MenuItemFactory.Create(Localization.Current["GroupView_Small"], Window.ChangeViewCommand, FlatIcon.Get("SectionView"), KnownView.Small);
                // The getter runs again on every enumeration, so the check mark shows the window's
                // view mode at the moment the item is built.
                small.IsChecked = Window.ViewMode == KnownView.Small;
                yield return small;

                var large = NeatView.Misc.MenuItemFactory.Create(Localization.Current["GroupView_Large"], Window.ChangeViewCommand, FlatIcon.Get("GridView"), KnownView.Large);
                large.IsChecked = Window.ViewMode == KnownView.Large;
                yield return large;

                var details = NeatView.Misc.MenuItemFactory.Create(Localization.Current["GroupView_Details"], Window.ChangeViewCommand, FlatIcon.Get("TabletView"), KnownView.Details);
                details.IsChecked = Window.ViewMode == KnownView.Details;
                yield return details;
            }
        }
    }
}
