using System.Collections.Generic;
using MediatR;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;

namespace DalmeLio.Browser.Notifications
{
    /// <summary>
    /// Notification raised when a scheduled transfer is asked for from the browser: the chosen
    /// items, the folder they are in and the browser they were chosen in.
    /// </summary>
    public class CreateScheduledTransferFromBrowser : INotification
    {
        private readonly BrowserItemViewModel _source;
        private readonly List<BrowserItemViewModel> _items;
        private readonly BrowserViewModel _browser;

        public CreateScheduledTransferFromBrowser(List<BrowserItemViewModel> items, BrowserViewModel browser, BrowserItemViewModel folder)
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
