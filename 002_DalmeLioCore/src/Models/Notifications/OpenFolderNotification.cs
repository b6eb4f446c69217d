/*
 * MediatR notification asking to open either a storage folder or a local path. Each constructor
 * sets only one of them and leaves the other null. ItemsToSelect is optional and can be set after
 * construction.
 */
using System.Collections.Generic;
using MediatR;

namespace DalmeLio.Core.Models.Notifications
{
    public class OpenFolderNotification : INotification
    {
        private readonly string localPath;
        private readonly FileEntryBase folder;
        private List<FileEntryBase> itemsToSelect;

        public OpenFolderNotification(FileEntryBase folder)
        {
            this.folder = folder;
        }

        public OpenFolderNotification(string localPath)
        {
            this.localPath = localPath;
        }

        public string LocalPath => localPath;

        public FileEntryBase Folder => folder;

        public List<FileEntryBase> ItemsToSelect
        {
            get => itemsToSelect;
            set => itemsToSelect = value;
        }
    }
}
