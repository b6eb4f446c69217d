using System;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;

namespace OpenDrive.Models
{
    /// <summary>
    /// A folder of an OpenDrive listing ("Folders"); member names follow the JSON keys, times are
    /// seconds since 1970 (UTC).
    /// </summary>
    public class OpenDriveFolder
    {
        public string FolderID { get; set; }

        public string Name { get; set; }

        public long DateCreated { get; set; }

        public long DateModified { get; set; }

        public FileEntryBase ToFileEntryBase(int accountId)
        {
            return new FileEntry(accountId)
            {
                ID = FolderID,
                Name = Name,
                IsDirectory = true,
                Type = StorageEntryType.Folder,
                CreatedTime = OpenDriveTime.ToLocal(DateCreated),
                LastModification = OpenDriveTime.ToLocal(DateModified)
            };
        }
    }

    /// <summary>
    /// A file of an OpenDrive listing ("Files"); Size comes as text, DownloadLink is where its
    /// content is read from.
    /// </summary>
    public class OpenDriveFile
    {
        public string FileId { get; set; }

        public string Name { get; set; }

        public string Size { get; set; }

        public long DateModified { get; set; }

        public string DownloadLink { get; set; }

        public FileEntryBase ToFileEntryBase(int accountId)
        {
            return new FileEntry(accountId)
            {
                ID = FileId,
                Name = Name,
                Size = CommonHelper.ParseLong(Size),
                IsDirectory = false,
                Type = StorageEntryType.File,
                LastModification = OpenDriveTime.ToLocal(DateModified),
                DownloadUrl = DownloadLink
            };
        }
    }

    internal static class OpenDriveTime
    {
        public static DateTime? ToLocal(long unixSeconds)
        {
            return unixSeconds <= 0 ? (DateTime?)null : DateTimeOffset.FromUnixTimeSeconds(unixSeconds).LocalDateTime;
        }
    }
}
