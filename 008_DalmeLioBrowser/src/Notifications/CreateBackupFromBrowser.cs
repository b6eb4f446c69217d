/*
 * MediatR notification carrying the selected browser items, the browser view model they came from
 * and a folder item, all exposed read-only to handlers.
 */
using System.Collections.Generic;
using MediatR;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;

namespace DalmeLio.Browser.Notifications
{
    public class CreateBackupFromBrowser : INotification
    {
        private readonly BrowserItemViewModel _source;
        private readonly List<BrowserItemViewModel> _items;
        private readonly BrowserViewModel _browser;

        /// <summary>
        /// The items list is stored by reference, so later changes the caller makes to it are
        /// visible to handlers.
        /// </summary>
        public CreateBackupFromBrowser(List<BrowserItemViewModel> items, BrowserViewModel browser, BrowserItemViewModel folder)
        {
            _source = folder;
            _items = items;
            _browser = browser;
        }

        public BrowserItemViewModel Folder => _source;

        public List<BrowserItemViewModel> Items => _items;

        public BrowserViewModel Browser => _browser;
    }
}
