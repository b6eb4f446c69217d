using System;
using System.Reflection;

using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Security;
using DalmeLio.Core.Misc;

using DalmeLio.S3Core.Models;

namespace DalmeLio.S3Core
{
    /// <summary>
    /// S3 file entry: a bucket, a "folder" (key prefix) or an object.
    /// ID holds "/" plus the key (or plus the bucket name for a bucket). BucketName
    /// is kept to avoid parsing the ID over and over.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "renaming")]
    public class S3FileEntry: FileEntryBase
    {
        /// <summary>
        /// Bucket holding this entry.
        /// </summary>
        public string BucketName { get; set; }

        /// <summary>
        /// True if the entry represents a bucket.
        /// </summary>
        public bool IsBucket { get; set; }

        public S3FileEntry()
        {
        }

        public S3FileEntry(int accountId)
            : base(accountId)
        {
        }

        /// <summary>
        /// Fill entry as a bucket.
        /// </summary>
        public void InitAsBucket(Bucket bucket)
        {
            // A bucket's ID is "/" plus its name, so entry code treats it like a top-level key.
            this.ID = "/" + bucket.Name;
            this.BucketName = bucket.Name;
            this.Name = bucket.Name;
            this.Type = StorageEntryType.Folder;
            this.IsDirectory = true;
            this.IsBucket = true;
            this.FullName = "/" + this.Name;
        }

        /// <summary>
        /// Fill entry from an object of bucket. An object key ending with "/" is
        /// rendered as a folder.
        /// </summary>
        public void InitAsObject(BucketItem item, string bucketName)
        {
            this.BucketName = bucketName;
            this.ID = "/" + item.Key;
            string trimmed = this.ID.TrimEnd('/');
            // The name is the last segment, ignoring a trailing slash, e.g. "a/b/" gives "b".
            this.Name = trimmed.Substring(trimmed.LastIndexOf('/') + 1);
            this.LastModification = CommonHelper.ParseDate(item.LastModified);
            // Only a key ending in "/" is a folder; its size is never read.
            this.IsDirectory = this.ID.EndsWith("/");
            if (this.IsDirectory)
            {
                this.Type = StorageEntryType.Folder;
            }
            else
            {
                this.Size = CommonHelper.ParseLong(item.Size);
                this.Type = StorageEntryType.File;
            }
        }

        /// <summary>
        /// Fill entry from a common prefix.
        /// </summary>
        public void InitAsPrefix(CommonPrefixes item, string bucketName)
        {
            this.BucketName = bucketName;
            this.ID = "/" + item.Prefix;
            // Both ends are trimmed, so "a/b/" gives name "b"; an empty prefix gives an empty
            // name, which the lister drops.
            string trimmed = this.ID.Trim('/');
            this.Name = trimmed.Substring(trimmed.LastIndexOf('/') + 1);
            this.IsDirectory = true;
            this.Type = StorageEntryType.Folder;
        }
    }
}
