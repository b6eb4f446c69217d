/*
 * Marks one file entry as a favorite, with its own id and the time it was added.
 */
using System;
using DalmeLio.Core.Models;

namespace DalmeLio.Models.RecentFiles
{
    [Serializable]
    public class FavoriteItem
    {
        public string Id { get; set; }

        public DateTime Added { get; set; }

        public FileEntryBase Item { get; set; }
    }
}
