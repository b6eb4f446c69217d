/*
 * Keeps a flat, grouped list for a WPF view, where each group is a GroupHeader followed by its
 * items inside one ObservableCollection<object>. A default ICollectionView wraps that list for
 * filtering. A full rebuild groups the source by GetGroupKey and sorts both groups and items
 * newest first by GetSortDate. Between rebuilds, source change events are mirrored on the UI
 * dispatcher: items go directly under their header, and headers whose group becomes empty are
 * dropped. Subclasses supply only the key and the date.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using GalaSoft.MvvmLight;

namespace DalmeLio.Dialogs.ViewModels.RecentFiles {
    public abstract class GroupingBase<TItem> : ObservableObject where TItem : class {
        /// <summary>
        /// Lock handed to WPF so the flat list can be changed from other threads while it is bound.
        /// </summary>
        private readonly object _collectionLock = new();
        /// <summary>
        /// Kept so that each rebuild, which replaces View, can reapply the last filter; it can be
        /// set before any view exists.
        /// </summary>
        private Predicate<object> filter;
        private ObservableCollection<TItem> _source = new();
        /// <summary>
        /// Maps each group key to its header, and the same header object sits in the flat list, so
        /// the two must be changed together.
        /// </summary>
        private readonly Dictionary<string, GroupHeader> _groupHeaders = new();

        private readonly ObservableCollection<object> _flatItems = new();
        /// <summary>
        /// Null until the first rebuild creates it.
        /// </summary>
        private ICollectionView _view;

        protected GroupingBase()
        {
            // Watches the initially empty source, which AddItem and RemoveItem change.
            _source.CollectionChanged += OnSourceChanged;
        }

        public ObservableCollection<object> FlatItems => _flatItems;

        public ICollectionView View {
            get => _view;
            private set => _view = value;
        }

        public ObservableCollection<TItem> SourceItems => _source;

        /// <summary>
        /// Inserting at index 0 raises an Add event, and that event places the item directly under
        /// its group's header.
        /// </summary>
        public void AddItem(TItem item) {
            _source.Insert(0, item);
        }

        public void RemoveItem(TItem item) {
            _source.Remove(item);
        }

        /// <summary>
        /// Replaces the source and does a full rebuild, which also creates View.
        /// </summary>
        public void Initialize(ObservableCollection<TItem> sourceItems) {
            _source = sourceItems;
            _source.CollectionChanged += OnSourceChanged;

            RebuildFlatList();
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // A reset carries no item lists, so the whole flat list is rebuilt instead.
            if(e.Action == NotifyCollectionChangedAction.Reset) {
                RebuildFlatList();
                return;
            }

            // Changes are applied on the UI thread, and the caller waits for them. For a Replace,
            // the new items are added before the old ones are removed.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if(e.NewItems != null)
                    foreach(var item in e.NewItems.Cast<TItem>())
                        AddToGroup(item);

                if(e.OldItems != null)
                    foreach(var item in e.OldItems.Cast<TItem>())
                        RemoveFromGroup(item);
            });
        }

        protected abstract string GetGroupKey(TItem item);
        protected abstract DateTime GetSortDate(TItem item);


        private void AddToGroup(TItem item) {
            var key = GetGroupKey(item);
            // A new key gets its header at the very top, so a new group appears first.
            if(!_groupHeaders.TryGetValue(key, out var header)) {
                header = new GroupHeader(key);
                _groupHeaders[key] = header;
                FlatItems.Insert(0, header);
            }

            // Example: with [H1, a, H2, b] and a new item c under H2, headerIndex is 2 and c lands
            // at 3, giving [H1, a, H2, c, b].
            var headerIndex = FlatItems.IndexOf(header);
            var insertPos = headerIndex +1;

            FlatItems.Insert(insertPos, item);
        }

        private void RemoveFromGroup(TItem item) {
            var itemPos = FlatItems.IndexOf(item);

            if(itemPos == -1)
                return;

            FlatItems.RemoveAt(itemPos);
            
            // If a header sits directly above the gap and is followed by another header or the end
            // of the list, the group is now empty. Example: removing a from [H1, a, H2, b] leaves
            // [H1, H2, b], so H1 and its dictionary entry are removed too.
            if(itemPos > 0 && FlatItems[itemPos - 1] is GroupHeader headerAbove)
                if(itemPos >= FlatItems.Count || FlatItems[itemPos] is GroupHeader) {
                    FlatItems.Remove(headerAbove);
                    _groupHeaders.Remove(headerAbove.Title);
                }
        }

        private void RebuildFlatList() {
            Application.Current.Dispatcher.Invoke(RebuildFlatListInternal);
        }

        /// <summary>
        /// Stores the filter even when no view exists yet, so the next rebuild applies it; if a
        /// view exists, the filter is applied and refreshed at once.
        /// </summary>
        public void SetFilter(Predicate<object> filter) {
            this.filter = filter;
            if(View != null)
                View.Filter = filter;
            View?.Refresh();
        }

        private GroupHeader FindGroupHeader(string key) {
            return FlatItems.OfType<GroupHeader>()
                .FirstOrDefault(h => h.Title == key);
        }

        private int FindInsertPositionForGroup(DateTime groupDate) {
            for(var i = 0; i < FlatItems.Count; i++)
                if(FlatItems[i] is GroupHeader header && DateTime.Parse(header.Title) < groupDate)
                    return i;

            return FlatItems.Count;
        }


        protected virtual int FindInsertPositionInGroup(DateTime itemDate, int groupStartIndex) {
            for(var i = groupStartIndex+1; i < FlatItems.Count; i++) {
                if(FlatItems[i] is GroupHeader) // reached next group
                    return i;

                if(FlatItems[i] is not TItem existingItem)
                    continue;

                var existingDate = GetSortDate(existingItem);
                if(existingDate < itemDate)
                    return i;
            }

            return FlatItems.Count;
        }

        private int FindGroupEnd(int headerIndex) {
            for(var i = headerIndex + 1; i < FlatItems.Count; i++)
                if(FlatItems[i] is GroupHeader)
                    return i - 1;

            return FlatItems.Count - 1;
        }

        private void RebuildFlatListInternal() {
            _groupHeaders.Clear();
            _flatItems.Clear();

            // Groups are sorted descending by the date of each group's first source item, and
            // items inside each group are also sorted newest first.
            var grouped = _source
                .GroupBy(GetGroupKey)
                .OrderByDescending(g => GetSortDate(g.First()));

            foreach(var group in grouped) {
                var header = new GroupHeader(group.Key);
                _groupHeaders[group.Key] = header;
                _flatItems.Add(header);

                foreach(var item in group.OrderByDescending(GetSortDate))
                    _flatItems.Add(item);
            }

            // GetDefaultView returns the view tied to this collection, so the stored filter is set
            // on it after every rebuild.
            View = CollectionViewSource.GetDefaultView(_flatItems);
            View.Filter = filter;

            // Lets WPF bindings accept later changes to the list made under this lock from other
            // threads.
            BindingOperations.EnableCollectionSynchronization(_flatItems, _collectionLock);
        }
    }
}
