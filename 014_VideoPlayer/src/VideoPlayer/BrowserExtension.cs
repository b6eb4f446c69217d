/*
 * Adds a single Play entry to the browser context menu for a file that passes the same MIME prefix
 * test as AppFactory.CanOpen, and opens that file in a new App when chosen.
 */
using DalmeLio.Apps;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using NeatView.Controls;
using NeatView.Misc;
using System.Collections.Generic;
using System.Windows.Input;

namespace VideoPlayer
{
    public class BrowserExtension : BrowserBaseExtension
    {
        BrowserViewModel _browser;

        public BrowserExtension()
        { }

        private ICommand PlayCommand => new DelegateCommand<BrowserItemViewModel>(OnPlay);

        public override List<MenuItem> GetSingleFileContextMenuItems(BrowserViewModel browser, BrowserItemViewModel item = null)
        {
            // The browser is kept in a field because OnPlay receives only the item. Each App it
            // creates uses the browser from the latest menu request.
            _browser = browser;


            var items = new List<MenuItem>();

            // An explicit item wins over the current selection. With neither, the list comes back
            // empty.
            var file = item ?? browser.Selection.Item;

            if (file != null)
            {
                if (file.Model.MimeType != null && file.Model.MimeType.StartsWith(StringDecryptor.GetString(689387705)))
                {
                    items.Add(MenuItemFactory.Create(Loc.Get(StringDecryptor.GetString(689387661)), PlayCommand, FlatIcon.Get(StringDecryptor.GetString(689387675)), file));
                }
            }

            return items;
        }

        private void OnPlay(BrowserItemViewModel file)
        {
            var app = new App { Browser = _browser };

            // Чтобы сработал Open из App.cs
            app.Open(file.Model);
        }
    }
}
