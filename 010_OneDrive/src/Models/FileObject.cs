using System;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using Newtonsoft.Json;

namespace OneDrive.Models
{
    /// <summary>
    /// A Graph drive item (file or folder) as the API returns it.
    /// </summary>
    [Serializable]
    public class FileObject
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("webUrl")]
        public string WebUrl { get; set; }

        [JsonProperty("createdDateTime")]
        public string CreatedDateTime { get; set; }

        [JsonProperty("lastModifiedDateTime")]
        public string LastModifiedDateTime { get; set; }

        [JsonProperty("parentReference")]
        public ParentReference Parent { get; set; }

        /// <summary>Present (possibly empty) on folders only.</summary>
        [JsonProperty("folder")]
        public FolderFacet Folder { get; set; }

        [JsonProperty("file")]
        public FileFacet File { get; set; }

        /// <summary>Set on special folders such as the camera roll ("photos").</summary>
        [JsonProperty("specialFolder")]
        public SpecialFolderFacet SpecialFolder { get; set; }

        /// <summary>The item of another drive a shared item stands for.</summary>
        [JsonProperty("remoteItem")]
        public FileObject RemoteItem { get; set; }

        [JsonProperty("@microsoft.graph.downloadUrl")]
        public string DownloadUrl { get; set; }

        [JsonIgnore]
        public bool IsDirectory => Folder != null || RemoteItem?.Folder != null;

        /// <summary>
        /// The Photos special folder, which the program shows as its own special folder
        /// (GetSpecialFolderContent "special_photos") rather than in listings.
        /// </summary>
        [JsonIgnore]
        public bool IsPhotos => string.Equals(SpecialFolder?.Name, "photos", StringComparison.OrdinalIgnoreCase);

        public FileEntryBase ToFileEntryBase(int accountId)
        {
            return new FileEntry(accountId, this);
        }

        /// <summary>
        /// Copies the item into the entry. The path comes from parentReference.path
        /// ("/drive/root:/a/b"), whose part after "root:" is the parent folder's path.
        /// </summary>
        internal void FillEntry(FileEntry entry)
        {
            entry.ID = Id;
            entry.Name = Name;
            entry.Size = Size;
            entry.IsDirectory = IsDirectory;
            entry.Type = IsDirectory ? StorageEntryType.Directory : StorageEntryType.File;
            entry.LastModification = CommonHelper.ParseDate(LastModifiedDateTime)?.ToLocalTime();
            entry.CreatedTime = CommonHelper.ParseDate(CreatedDateTime)?.ToLocalTime();
            entry.DownloadUrl = DownloadUrl;
            entry.RemoteItem = RemoteItem;
            entry.FullName = CommonHelper.PathCombine(Parent?.GetFolderPath() ?? "/", Name ?? string.Empty);
        }
    }

    [Serializable]
    public class ParentReference
    {
        [JsonProperty("driveId")]
        public string DriveId { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        /// <summary>
        /// The folder path within the drive: "/drive/root:/a/b" gives "/a/b", "/drive/root:" gives "/".
        /// </summary>
        public string GetFolderPath()
        {
            if (string.IsNullOrEmpty(Path))
                return null;
            var index = Path.IndexOf("root:", StringComparison.Ordinal);
            var folder = index < 0 ? Path : Path.Substring(index + "root:".Length);
            folder = Uri.UnescapeDataString(folder);
            return folder.Length == 0 ? "/" : folder;
        }
    }

    [Serializable]
    public class FolderFacet
    {
        [JsonProperty("childCount")]
        public int ChildCount { get; set; }
    }

    [Serializable]
    public class FileFacet
    {
        [JsonProperty("mimeType")]
        public string MimeType { get; set; }
    }

    [Serializable]
    public class SpecialFolderFacet
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
