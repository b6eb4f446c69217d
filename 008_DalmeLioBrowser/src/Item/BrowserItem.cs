/*
 * Picks a view-model type for a storage entry and builds it, caching the choice per account. The
 * type is the one exported subclass of BrowserItemViewModel in the entry's own assembly, else
 * StorageContentItemViewModel.
 */
using System.Collections.Generic;
using System.Linq;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;

namespace DalmeLio.Browser.Item
{
    public static class BrowserItem
    {
        private static readonly Dictionary<int, System.Type> _vmTypeCache = new Dictionary<int, System.Type>();

        public static BrowserItemViewModel Create(FileEntryBase item)
        {
            // The cache is keyed only by AccountId, so later entries from the same account reuse
            // the first entry's type.
            _vmTypeCache.TryGetValue(item.AccountId, out var type);

            if (type == null)
            {
                // SingleOrDefault throws if the assembly exports more than one subclass.
                type = item.GetType().Assembly.GetExportedTypes()
                    .SingleOrDefault(x => x.IsSubclassOf(typeof(BrowserItemViewModel)));

                if (type == null)
                {
                    type = typeof(StorageContentItemViewModel);
                }

                _vmTypeCache[item.AccountId] = type;
            }

            // The chosen type needs a public constructor that accepts this entry.
            return (BrowserItemViewModel) System.Activator.CreateInstance(type, item);
        }
    }
}
