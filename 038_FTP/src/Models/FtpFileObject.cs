/*
 * Carries the fields of one remote FTP entry through get and set method pairs, with no checks or
 * derived values. All fields keep their default values until set. The id, name, size, directory
 * flag and modification time are read when a browser file entry is built from it.
 */
using System;

namespace FTP.Models
{
    [Serializable]
    internal sealed class FtpFileObject
    {
        private string _id;
        private bool _isSymbolicLink;
        private bool _isDirectory;
        private bool _isHidden;
        private bool _isAccessible;
        private DateTime _creationTime;
        private DateTime _lastModification;
        private long _size;
        private string _permissions;
        private string _name;
        private string _fullPath;

        /// <summary>
        /// All fields start at defaults: null strings, false flags, zero size and DateTime.MinValue
        /// times.
        /// </summary>
        public FtpFileObject()
        {
        }

        /// <summary>
        /// The file entry uses this id as both its ID and its full path.
        /// </summary>
        public string GetId() => _id;

        public void SetId(string value) => _id = value;

        public bool GetIsSymbolicLink() => _isSymbolicLink;

        public void SetIsSymbolicLink(bool value) => _isSymbolicLink = value;

        /// <summary>
        /// Decides whether the file entry is shown as a folder or a file.
        /// </summary>
        public bool IsDirectory() => _isDirectory;

        public void SetIsDirectory(bool value) => _isDirectory = value;

        public bool GetIsHidden() => _isHidden;

        public void SetIsHidden(bool value) => _isHidden = value;

        public bool GetIsAccessible() => _isAccessible;

        public void SetIsAccessible(bool value) => _isAccessible = value;

        public DateTime GetCreationTime() => _creationTime;

        public void SetCreationTime(DateTime value) => _creationTime = value;

        /// <summary>
        /// Stored as given; the file entry converts it to local time.
        /// </summary>
        public DateTime GetLastModification() => _lastModification;

        public void SetLastModification(DateTime value) => _lastModification = value;

        public long GetSize() => _size;

        public void SetSize(long value) => _size = value;

        public string GetPermissions() => _permissions;

        public void SetPermissions(string value) => _permissions = value;

        public string GetName() => _name;

        public void SetName(string value) => _name = value;

        public string GetFullPath() => _fullPath;

        public void SetFullPath(string value) => _fullPath = value;
    }
}
