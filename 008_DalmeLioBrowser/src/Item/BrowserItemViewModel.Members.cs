using System;
using System.Windows.Media;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;

namespace DalmeLio.Browser.Item
{
    /// <summary>
    /// Members the browser reads under other names: the sort keys of the listing (BrowserContent
    /// sorts by the Display* properties), the model under Item, folder and drag checks, and the
    /// parent folder used when the open folder has been deleted.
    /// </summary>
    public partial class BrowserItemViewModel
    {
        /// <summary>
        /// Sort key of the name column.
        /// </summary>
        public string DisplayName => Name;

        /// <summary>
        /// Sort key of the modification column; items without a date sort first.
        /// </summary>
        public DateTime? DisplayModified => LastModification;

        /// <summary>
        /// Sort key of the creation date.
        /// </summary>
        public DateTime? DisplayCreated => Model?.CreatedTime;

        /// <summary>
        /// Sort key of the type column: the upper-case extension, empty for folders and files
        /// without one.
        /// </summary>
        public string DisplayType => FileExtension ?? string.Empty;

        /// <summary>
        /// Sort key of the size column (-1 for folders, see Size).
        /// </summary>
        public long DisplaySize => Size;

        /// <summary>
        /// The preview shown for the item: its thumbnail once loaded.
        /// </summary>
        public ImageSource DisplayImage => Thumbnail;

        /// <summary>
        /// The icon shown for the item when it has no preview (an account logo or custom folder
        /// icon, otherwise null so the type icon is drawn).
        /// </summary>
        public object DisplayIcon => FolderIcon;

        /// <summary>
        /// The entry this view model wraps (Item and File are other names for Model).
        /// </summary>
        public FileEntryBase Item => Model;

        public FileEntryBase File => Model;

        public virtual bool CanBeCopied => CanBeTransferred;

        public virtual bool CanBeDownloaded => CanBeTransferred;

        /// <summary>
        /// Whether the item can take part in a batch rename.
        /// </summary>
        public virtual bool CanBeAdvancedRenamed => CanBeRenamed;

        /// <summary>
        /// A drive of the local machine rather than a folder.
        /// </summary>
        public bool IsVolume => Type == StorageEntryType.Drive || Type == StorageEntryType.DriveRoot;

        public bool IsBookmarked => Type == StorageEntryType.Bookmark;

        public bool IsFolder => IsDirectory;

        /// <summary>
        /// The entry a view model wraps, so a list of items can be handed on as entries.
        /// </summary>
        public static explicit operator FileEntryBase(BrowserItemViewModel item)
        {
            return item?.Model;
        }

        /// <summary>
        /// Whether the item can be dragged out of the list (to another folder, pane or Explorer).
        /// </summary>
        public virtual bool AllowDrag => CanBeTransferred;

        /// <summary>
        /// Fixed items (the special folders of a drive) are listed before the others.
        /// </summary>
        public virtual bool IsFixed => Type == StorageEntryType.SpecialFolder;

        /// <summary>
        /// The folder holding this item, looked up by path through the account's connection manager;
        /// null without an account, at the root, or when the parent cannot be found.
        /// </summary>
        public BrowserItemViewModel MyParent
        {
            get
            {
                if (Manager == null || string.IsNullOrEmpty(FullName))
                    return null;

                var parentPath = CommonHelper.GetParent(FullName);
                if (string.IsNullOrEmpty(parentPath) || parentPath == FullName)
                    return null;

                var parent = Manager.GetItemByPath(parentPath, true);
                return parent == null ? null : BrowserItem.Create(parent);
            }
        }
    }
}
