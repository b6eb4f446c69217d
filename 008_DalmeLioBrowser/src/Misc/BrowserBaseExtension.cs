namespace DalmeLio.Browser.Misc
{
    using DalmeLio.Browser.Browser;
    using DalmeLio.Browser.Item;
    using NeatView.Misc;
    using System.Collections.Generic;

    /// <summary>
    /// The browser base extension.
    /// </summary>
    public abstract class BrowserBaseExtension
    {
        /// <summary>
        /// Creates context menu items to be used on a specified item.
        /// </summary>
        /// <param name="browser">The browser.</param>
        /// <param name="items">The item context.</param>
        /// <returns>Menu items.</returns>
        public virtual List<MenuItem> GetMultipleFilesContextMenuItems(BrowserViewModel browser, List<BrowserItemViewModel> items = null)
        {
            // The default returns an empty list, never null, so callers can merge results from
            // every extension without checks.
            return new List<MenuItem>();
        }

        /// <summary>
        /// Gets the single file context menu items.
        /// </summary>
        /// <param name="browser">The browser.</param>
        /// <param name="item">The item.</param>
        /// <returns>Menu items.</returns>
        public virtual List<MenuItem> GetSingleFileContextMenuItems(BrowserViewModel browser, BrowserItemViewModel item = null)
        {
            // Overrides may get a null item, because the parameter defaults to null; the default
            // adds no menu items.
            return new List<MenuItem>();
        }
    }
}
