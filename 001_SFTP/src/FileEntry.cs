/*
 * Builds a browser file entry for an account from a listed remote item, copying name, directory
 * flag, size, ID and modification time.
 */
using DalmeLio.Core.Models;
using DalmeLio.Core.Base;

namespace SFTP
{
    [System.Serializable]
    public class FileEntry : FileEntryBase
    {
        FileEntry()
        {

        }
        internal FileEntry(int accountId) : base(accountId)
        {
        }

        internal FileEntry(int accountId, Models.FtpFileObject item) : base(accountId)
        {
            this.Name = item.GetName();
            this.IsDirectory = item.GetIsDirectory();
            if (IsDirectory)
            {
                this.Type = StorageEntryType.Directory;
            }
            else
            {
                this.Type = StorageEntryType.File;
            }
            // ToLocalTime treats an Unspecified time as UTC and returns a Local one unchanged, so
            // the item's time kind decides the shift.
            this.LastModification = item.GetLastModification().ToLocalTime();
            this.Size = item.GetSize();
            this.ID = item.GetId();
        }
    }
}
