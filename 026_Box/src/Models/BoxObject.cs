using System;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;

namespace Box.Models
{
    /// <summary>
    /// A Box item (file or folder) as the API returns it; member names follow the JSON keys.
    /// </summary>
    public class BoxObject
    {
        public string type { get; set; }

        public string id { get; set; }

        public string name { get; set; }

        public long? size { get; set; }

        public string created_at { get; set; }

        public string modified_at { get; set; }

        public ParentObject parent { get; set; }

        public SharedLink shared_link { get; set; }

        /// <summary>
        /// The item as an entry of the account. The API gives no path, so the entry's ID is the
        /// item's ID and its path is left to the folder it is listed in.
        /// </summary>
        public FileEntryBase ToFileEntry(int accountId)
        {
            var isDirectory = type == "folder";
            return new FileEntry(accountId)
            {
                ID = id,
                Name = name,
                Size = size ?? 0,
                IsDirectory = isDirectory,
                Type = isDirectory ? StorageEntryType.Directory : StorageEntryType.File,
                LastModification = CommonHelper.ParseDate(modified_at)?.ToLocalTime(),
                CreatedTime = CommonHelper.ParseDate(created_at)?.ToLocalTime(),
                ParentId = parent?.id
            };
        }
    }

    /// <summary>A file object (answer of a file copy).</summary>
    public class FileObject : BoxObject
    {
    }

    /// <summary>A folder object; as a request body, the new folder's name and parent.</summary>
    public class FolderObject : BoxObject
    {
    }

    public class ParentObject
    {
        public string id { get; set; }
    }

    public class SharedLink
    {
        public string url { get; set; }

        public string access { get; set; }
    }

    /// <summary>One page of a folder listing or search.</summary>
    public class ItemCollection
    {
        public int total_count { get; set; }

        public System.Collections.Generic.List<BoxObject> entries { get; set; } = new System.Collections.Generic.List<BoxObject>();
    }

    /// <summary>The signed-in user: quota in bytes and the upload limit.</summary>
    public class BoxUser
    {
        public string id { get; set; }

        public string login { get; set; }

        public long space_amount { get; set; }

        public long space_used { get; set; }

        public long max_upload_size { get; set; }
    }
}
