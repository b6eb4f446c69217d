/*
 * Selects, scrolls to and focuses entries in the browser's list view, and keeps a bounded
 * back/forward navigation history. SelectItems clears the current selection, finds each file
 * entry's item view model by comparing it with ==, and selects it according to the list's
 * selection mode. Only the first match is scrolled into view, and the content is refocused
 * afterwards if the list held keyboard focus. NavigationHistoryCollection keeps a list and a
 * current index under a lock: a normal navigation drops any forward entries before appending, and
 * the list is trimmed to its newest 50.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Models;
using NeatView.Controls;
using NeatView.Misc;

namespace DalmeLio.Browser.Misc {
    public static class MiscExtensions {
        /// <summary>
        /// Attached double property registered on this class; reads return 250.0 when no value has
        /// been set.
        /// </summary>
        public static readonly DependencyProperty TargetWidthProperty = DependencyProperty.RegisterAttached("TargetWidth", typeof(double), typeof(MiscExtensions), new PropertyMetadata(250.0));

        public static void SetTargetWidth(UIElement element, double value) => element.SetValue(TargetWidthProperty, value);
        public static double GetTargetWidth(UIElement element) => (double)element.GetValue(TargetWidthProperty);

        /// <summary>
        /// Task.Delay(0) returns an already completed task, so with the default delay the selection
        /// runs before this method returns; as async void, callers cannot await it.
        /// </summary>
        public static async void SelectItemsWithDelay(this BrowserViewModel browser, FileEntryBase item, int delay = 0) {
            await Task.Delay(delay);
            SelectItems(browser, new List<FileEntryBase> { item });
        }

        public static void FocusV1(this BrowserViewModel browser) {
            browser.Window.FocusContent();
        }

        /// <summary>
        /// Selects the first row if nothing is selected, then forces layout so the selected row's
        /// container exists before focusing it; ContainerFromIndex gives null for a row not
        /// realized, and then nothing is focused.
        /// </summary>
        public static void FocusV2(this BrowserViewModel browser) {
            if (browser.Window.ListView.Items.Count > 0) {
                if (browser.Window.ListView.SelectedIndex == -1) {
                    browser.Window.ListView.SelectedIndex = 0;
                }

                browser.Window.ListView.UpdateLayout();

                if (browser.Window.ListView.ItemContainerGenerator.ContainerFromIndex(browser.Window.ListView.SelectedIndex) is UIElement content) {
                    content.Focus();
                }
            }
        }

        /// <summary>
        /// Same steps as FocusV2, but on any ListView passed in.
        /// </summary>
        public static void FocusListView(this ListView listView) {
            if (listView.Items.Count > 0) {
                if (listView.SelectedIndex == -1) {
                    listView.SelectedIndex = 0;
                }

                listView.UpdateLayout();

                if (listView.ItemContainerGenerator.ContainerFromIndex(listView.SelectedIndex) is UIElement content) {
                    content.Focus();
                }
            }
        }

        public static async void SelectItemsWithDelay(this BrowserViewModel browser, List<FileEntryBase> items, int delay = 0) {
            await Task.Delay(delay);
            SelectItems(browser, items);
        }

        /// <summary>
        /// Any exception thrown here is swallowed, leaving whatever selection was made before it.
        /// In Single mode each match overwrites SelectedItem, so with items [A, B] both present, B
        /// ends up selected while A is the one scrolled into view.
        /// </summary>
        public static void SelectItems(this BrowserViewModel browser, List<FileEntryBase> items) {
            try {
                var listView = browser.Window.ListView;

                if (listView.SelectionMode == System.Windows.Controls.SelectionMode.Single) {
                    listView.SelectedItem = null;
                }
                else {
                    listView.SelectedItems.Clear();
                }

                // Stays true until the first matching entry has been scrolled to; false after the
                // loop means at least one entry was selected.
                var visible = true;

                foreach (var item in items) {
                    if (item != null) {
                        var itemVm = browser.Content.Items.FirstOrDefault(x => x.Item == item);

                        if (itemVm != null) {
                            if (listView.SelectionMode == System.Windows.Controls.SelectionMode.Single) {
                                listView.SelectedItem = itemVm;
                            }
                            else {
                                listView.SelectedItems.Add(itemVm);
                            }

                            if (visible) {
                                ScrollItemIntoView(browser, itemVm);

                                visible = false;
                            }
                        }
                    }
                }

                // Focus is restored only when something was selected and the list already had
                // keyboard focus, so selecting never steals focus from elsewhere.
                if (visible == false && (listView.IsKeyboardFocused || listView.IsKeyboardFocusWithin)) {
                    browser.Window.FocusContent();
                }
            }
            catch {
            }
        }

        /// <summary>
        /// Returns without scrolling when the item is not a BrowserItemViewModel, when ItemsView is
        /// not a CollectionView, or when the item is not in that view (index -1).
        /// </summary>
        private static void ScrollItemIntoView(BrowserViewModel browser, object item) {
            try {
                var listView = browser.Window.ListView;

                if (!(item is BrowserItemViewModel itemViewModel)) {
                    return;
                }

                var collectionView = browser.Content.ItemsView as CollectionView;
                int? numIndex = collectionView?.IndexOf(itemViewModel);

                if (!numIndex.HasValue || numIndex.Value < 0) {
                    return;
                }

                // Details view scrolls by item; other views scroll the wrap panel by the item's
                // index in the collection view, which follows the view's sorting and filtering.
                if (browser.Window.ViewMode == KnownView.Details) {
                    browser.Window.ListView.ScrollIntoView(item);
                }
                else {
                    var panel = listView.FindVisualChild<VirtualizingWrapPanel>();

                    panel?.ScrollToIndex((int)numIndex);
                }
            }
            catch {
                // If the index-based scroll throws, the list's own item-based scroll is used
                // instead.
                browser.Window.ListView.ScrollIntoView(item);
            }
        }
    }

    /// <summary>
    /// _CurrentIndex is -1 while the history is empty and otherwise points into _History.
    /// </summary>
    public class NavigationHistoryCollection<T> {
        private readonly List<T> _History;
        private readonly object _SyncLock;
        private int _CurrentIndex;

        public NavigationHistoryCollection() {
            this._History = new List<T>();
            this._SyncLock = new object();
            this._CurrentIndex = -1;
        }

        public IEnumerable<T> History {
            get {
                return this._History.AsReadOnly();
            }
        }

        /// <summary>
        /// For a reference type T, null means there is no forward entry; Update relies on this.
        /// </summary>
        public T GetNextItem() {
            if (this._CurrentIndex < this._History.Count - 1) {
                return this._History[this._CurrentIndex + 1];
            }

            return (default(T));
        }

        /// <summary>
        /// Returns default when the index is 0 or -1, so the oldest entry has no previous item.
        /// </summary>
        public T GetPreviousItem() {
            if (this._CurrentIndex > 0) {
                return this._History[this._CurrentIndex - 1];
            }

            return (default(T));
        }

        /// <summary>
        /// Removes the oldest entries and shifts the index with them: with 52 entries and index 51,
        /// two are removed and the index becomes 49. Called only from inside Update's lock.
        /// </summary>
        private void TrimIfNecessary() {
            int countToTrim = this._History.Count - 50;

            if (countToTrim > 0) {
                this._History.RemoveRange(0, countToTrim);
                this._CurrentIndex -= countToTrim;
            }
        }

        /// <summary>
        /// Keeps only the current entry when the index is valid; otherwise empties the history.
        /// </summary>
        public void Reset() {
            lock (this._SyncLock) {
                if ((this._CurrentIndex >= 0) && (this._CurrentIndex < this._History.Count)) {
                    var currentItem = this._History[this._CurrentIndex];
                    this._History.Clear();
                    this._History.Add(currentItem);
                    this._CurrentIndex = 0;
                }
                else {
                    this._History.Clear();
                    this._CurrentIndex = -1;
                }
            }
        }

        public void Update(T item, NavigationType navType) {
            lock (this._SyncLock) {
                // Normal navigation discards forward entries first: with 5 entries and index 2,
                // toRemove is 5 - 2 - 1 = 2, so entries 3 and 4 go, the new item lands at 3 and
                // the index becomes 3.
                if (navType == NavigationType.Normal) {
                    if (this.GetNextItem() != null) {
                        int toRemove = this._History.Count - this._CurrentIndex - 1;
                        this._History.RemoveRange(this._CurrentIndex + 1, toRemove);
                    }

                    this._History.Add(item);

                    this._CurrentIndex++;

                    this.TrimIfNecessary();
                }
                else if (navType == NavigationType.Backward) {
                    // Backward and Forward only move the index; the list itself is left unchanged.
                    this._CurrentIndex--;
                }
                else if (navType == NavigationType.Forward) {
                    this._CurrentIndex++;
                }
            }
        }
    }
}
