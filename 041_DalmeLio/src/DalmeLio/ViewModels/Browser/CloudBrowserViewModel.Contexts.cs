using System.Collections.Generic;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Core.Search;
using MenuItem = NeatView.Misc.MenuItem;

namespace DalmeLio.ViewModels.Browser
{
    public partial class CloudBrowserViewModel
    {
        private sealed partial class SearchContext
        {
            /// <summary>
            /// The home-level search: once the user has picked the accounts, the captured query is
            /// searched by name in them.
            /// </summary>
            public void StartSearch(List<BrowserItemViewModel> accounts)
            {
                var criteria = new SearchCriteria { NameContains = SearchQuery };
                Browser.ShowSearchResults(criteria, accounts);
            }
        }

        private sealed partial class ItemMenuContext
        {
            /// <summary>
            /// The items an extension adds to the context menu of this single item.
            /// </summary>
            public List<MenuItem> GetExtensionMenuItems(BrowserBaseExtension extension)
            {
                return extension.GetSingleFileContextMenuItems(Browser, Item);
            }
        }
    }
}
