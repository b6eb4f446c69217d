/*
 * MediatR notifications telling listeners that a cached folder listing changed; each names the
 * account and the folder path it touched. The abstract base holds a settable UpdateTreeView flag
 * and an Item. The removed and updated variants hide Item with their own read-only field, so
 * through a base-typed reference Item stays at its default for those two. The added variant stores
 * into the base field instead. The folder path is the item's parent, except for content updates,
 * which name the folder itself.
 */
using System.Collections.Generic;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using MediatR;

namespace DalmeLio.Core.Models.Notifications.Cache
{
    public abstract class CacheUpdateNotification : INotification
    {
        private FileEntryBase item;
        private bool updateTreeView;

        public abstract int AccountId { get; }

        public abstract string FolderPath { get; }

        protected CacheUpdateNotification()
        {
        }

        public FileEntryBase Item
        {
            get => item;
            protected set => item = value;
        }

        public bool UpdateTreeView
        {
            get => updateTreeView;
            set => updateTreeView = value;
        }
    }

    public class ContentUpdatedNotification : CacheUpdateNotification
    {
        private readonly List<FileEntryBase> content;
        private readonly FileEntryBase folder;

        public ContentUpdatedNotification(FileEntryBase folder, List<FileEntryBase> content)
        {
            this.folder = folder;
            this.content = content;
        }

        public List<FileEntryBase> Content => content;

        public FileEntryBase Folder => folder;

        /// <summary>
        /// Reads through Folder, so a null folder throws a NullReferenceException here.
        /// </summary>
        public override int AccountId => Folder.AccountId;

        public override string FolderPath => Folder.FullName;
    }

    public class ItemRemovedNotification : CacheUpdateNotification
    {
        private readonly FileEntryBase item;

        public ItemRemovedNotification(FileEntryBase item)
        {
            this.item = item;
        }

        public new FileEntryBase Item => item;

        public override int AccountId => Item.AccountId;

        public override string FolderPath => CommonHelper.GetParent(Item.FullName);
    }

    public class ItemUpdatedNotification : CacheUpdateNotification
    {
        private readonly FileEntryBase item;
        private readonly string oldFullName;

        public ItemUpdatedNotification(string oldFullName, FileEntryBase item)
        {
            this.item = item;
            this.oldFullName = oldFullName;
        }

        public new FileEntryBase Item => item;

        /// <summary>
        /// The path the item had before the change, so listeners can locate the old entry; the new
        /// path is in Item.FullName.
        /// </summary>
        public string OldFullName => oldFullName;

        public override int AccountId => Item.AccountId;

        public override string FolderPath => CommonHelper.GetParent(Item.FullName);
    }

    public class ItemAddedNotification : CacheUpdateNotification
    {
        public ItemAddedNotification(FileEntryBase addedItem)
        {
            // Uses the base's protected setter, so Item reads the same through base and derived
            // references.
            Item = addedItem;
        }

        public override int AccountId => Item.AccountId;

        public override string FolderPath => CommonHelper.GetParent(Item.FullName);
    }
}
