/*
 * MediatR notification published with the chosen browser items, their browser view model and a
 * folder item, exposed through read-only properties.
 */
using System.Collections.Generic;
using MediatR;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Browser;

namespace DalmeLio.Browser.Notifications
{
    public class CreateFolderNotificationFromBrowser : INotification
    {
        private readonly BrowserItemViewModel _source;
        private readonly List<BrowserItemViewModel> _items;
        private readonly BrowserViewModel _browser;

        /// <summary>
        /// No argument is validated or copied; the list and view models are kept as passed, so null
        /// arguments stay null.
        /// </summary>
        public CreateFolderNotificationFromBrowser(List<BrowserItemViewModel> items, BrowserViewModel browser, BrowserItemViewModel folder)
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
