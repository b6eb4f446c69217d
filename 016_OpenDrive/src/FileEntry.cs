using System;
using DalmeLio.Core.Models;

namespace OpenDrive
{
    /// <summary>
    /// An OpenDrive file or folder; its ID is the file or folder ID ("0" is the top folder).
    /// </summary>
    [Serializable]
    public class FileEntry : FileEntryBase
    {
        private FileEntry()
        {
        }

        public FileEntry(int accountId) : base(accountId)
        {
        }
    }
}
