/*
 * Bridges browser items to Windows Explorer drag and paste by registering them under a random key
 * and placing that key on the clipboard as a file drop path. When Start later receives
 * "key|destination", it looks up the registration and starts a copy or move of its items into the
 * local folder at that destination. Identical calls repeated within 3 seconds are ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Services;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Services;
using DalmeLio.Transfers.Transfers;

namespace DalmeLio.Browser.Misc
{
    public partial class WinExplorerTransfer
    {
        private static WinExplorerTransfer _winExplorerTransfer;
        private ITransferService _transferService;
        /// <summary>
        /// Registrations by key; RegisterDrop overwrites an entry with the same key instead of
        /// failing.
        /// </summary>
        private readonly Dictionary<string, DropRegistration> _dictionary;
        private string _lastCallUri;
        private DateTime _lastCallTime;

        private WinExplorerTransfer()
        {
            _dictionary = new Dictionary<string, DropRegistration>();
        }

        public static WinExplorerTransfer Instance => _winExplorerTransfer ?? (_winExplorerTransfer = new WinExplorerTransfer().BuildUp());

        /// <summary>
        /// Must be assigned before Start reaches its last line, which calls it without a null
        /// check.
        /// </summary>
        public ITransferService TransferService
        {
            get => _transferService;
            set => _transferService = value;
        }

        public string RegisterDrop(List<BrowserItemViewModel> items, bool isMove)
        {
            // The key is ten random characters followed by a colon, and it becomes the single
            // entry of the clipboard file drop list.
            var key = CommonHelper.RandomString(10) + @":";
            var drop = new DropRegistration { Items = items.Select(e => (FileEntryBase)e).ToList() };
            drop.SetIsMove(isMove);

            _dictionary[key] = drop;
            return key;
        }

        public void AddToClipboard(List<BrowserItemViewModel> files, bool isMove)
        {
            string dataObject = RegisterDrop(files, isMove);
            DataObject data = new DataObject();
            data.SetFileDropList(new StringCollection { dataObject });
            // Preferred DropEffect is written as the 4-byte integer of the Copy and Link flags;
            // passing true keeps the data on the clipboard after the application exits.
            data.SetData("Preferred DropEffect", new MemoryStream(BitConverter.GetBytes((int)(DragDropEffects.Copy | DragDropEffects.Link))));
            Clipboard.SetDataObject(data, true);
        }

        public void Start(string args)
        {
            if (args == null)
            {
                return;
            }

            // Exactly two parts are required, e.g. "key:|C:\Downloads" gives the key and the
            // destination; any other count is ignored.
            var split = args.Split('|');
            if (split.Length != 2)
            {
                return;
            }

            string dataKey = split[0];
            string downloadedPath = split[1];

            if (string.IsNullOrEmpty(dataKey)
                || string.IsNullOrEmpty(downloadedPath)
                || !_dictionary.ContainsKey(dataKey))
            {
                return;
            }

            var now = DateTime.UtcNow;
            // The same args within 3 seconds are dropped, e.g. calls at 0 s and 2 s start one
            // transfer, and a third at 4 s starts another, because the skipped call does not
            // update the time.
            if (args == _lastCallUri && now - _lastCallTime < TimeSpan.FromSeconds(3))
            {
                return;
            }

            _lastCallUri = args;
            _lastCallTime = now;

            var drop = _dictionary[dataKey];
            var account = AccountsProvider.Instance.LocalAccount;
            // The destination is converted to the Unix-style path form and resolved through the
            // local account, so the transfer targets a local folder entry.
            var dir = CommonHelper.ConvertWindowsPathToUnixPath(downloadedPath);
            var directory = ConnectionManagerProvider.GetConnectionManager(account).GetItemByPath(dir, true);
            TransferService.StartNew(drop.Items, directory, drop.IsMove);
        }

        private sealed partial class DropRegistration
        {
            private List<FileEntryBase> _items;
            private bool _isMove;

            public List<FileEntryBase> Items
            {
                get => _items;
                set => _items = value;
            }
        }
    }
}
