/*
 * Keeps one shared list of items waiting to be pasted, created lazily through Instance. Items
 * copied inside the program replace the list and are also handed to WinExplorerTransfer with the
 * cut flag. File paths read from the system clipboard replace it as converted items.
 * HasClipboardImage is set by the clipboard watcher on each poll.
 */
using System.Collections.Generic;
using System.Linq;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;

namespace DalmeLio.Browser.Misc
{
    public class CopyPasteManager
    {
        private readonly List<BrowserItemViewModel> m_filesToCopy;

        private static CopyPasteManager m_instance;

        private bool m_isCut;

        private bool m_hasClipboardImage;

        private CopyPasteManager()
        {
            this.m_filesToCopy = new List<BrowserItemViewModel>();
        }

        public static CopyPasteManager Instance
        {
            get
            {
                return m_instance
                       ?? (m_instance =
                           new CopyPasteManager().BuildUp(false));
            }
        }

        public bool CanPaste => this.m_filesToCopy.Count != 0;

        public bool IsCutSelected { get => m_isCut; set => m_isCut = value; }

        /// <summary>
        /// True when the OS clipboard currently holds a bitmap image.
        /// </summary>
        public bool HasClipboardImage { get => m_hasClipboardImage; set => m_hasClipboardImage = value; }

        public void AddObjects(List<BrowserItemViewModel> files)
        {
            this.m_filesToCopy.Clear();
            this.m_filesToCopy.AddRange(files);

            // If publishing to the shared clipboard fails, the error is swallowed and the internal
            // list stays replaced.
            try
            {
                WinExplorerTransfer.Instance.AddToClipboard(files, this.IsCutSelected);
            }
            catch
            {
                // Note: prevents crash
            }
        }

        public List<BrowserItemViewModel> GetObjects()
        {
            // Returns a copy, so callers cannot change the pending list.
            return this.m_filesToCopy.ToList();
        }

        public void Clear()
        {
            // Each pending item loses its cut mark before the list is emptied.
            foreach (BrowserItemViewModel item in this.m_filesToCopy)
            {
                item.IsCut = false;
            }

            this.m_filesToCopy.Clear();
        }

        public void AddObjects(List<string> files)
        {
            try
            {
                // The list is cleared first, so nothing is left to paste if conversion throws;
                // ClipboardWatcher passes null here when the clipboard holds no files.
                m_filesToCopy.Clear();
                var originalItems = Utils.ConvertItemsFromFilePaths(files);
                m_filesToCopy.AddRange(originalItems.Select(BrowserItem.Create));
            }
            catch
            {
                // Note: prevents crash
            }
        }
    }
}
