/*
 * Holds the attributes of one remote listing item in private fields, exposed through paired Get
 * and Set methods that store and return values with no checks or conversions. FileEntry's
 * constructor reads the name, directory flag, modification time, size and ID from it. Link,
 * readable, writable, creation time, owner and path are carried but not read by FileEntry.
 */
using System;

namespace SFTP.Models
{
    [Serializable]
    internal sealed class FtpFileObject
    {
        /// <summary>
        /// Copied as-is into FileEntry.ID.
        /// </summary>
        string _id;

        bool _isLink;
        bool _isDirectory;
        bool _isReadable;
        bool _isWritable;

        DateTime _creationTime;
        /// <summary>
        /// FileEntry shifts this to local time, so a UTC or Unspecified kind is converted while a
        /// Local kind passes through unchanged.
        /// </summary>
        DateTime _lastModification;

        /// <summary>
        /// A long, so sizes beyond int range fit; stays 0 when never set.
        /// </summary>
        long _size;

        string _owner;

        string _name;

        string _path;

        /// <summary>
        /// Leaves every field at its default: null strings, false flags, zero size and
        /// DateTime.MinValue times.
        /// </summary>
        public FtpFileObject()
        {
        }

        public string GetId()
        {
            return _id;
        }

        public void SetId(string value)
        {
            _id = value;
        }

        public bool GetIsLink()
        {
            return _isLink;
        }

        public void SetIsLink(bool value)
        {
            _isLink = value;
        }

        public bool GetIsDirectory()
        {
            return _isDirectory;
        }

        public void SetIsDirectory(bool value)
        {
            _isDirectory = value;
        }

        public bool GetIsReadable()
        {
            return _isReadable;
        }

        public void SetIsReadable(bool value)
        {
            _isReadable = value;
        }

        public bool GetIsWritable()
        {
            return _isWritable;
        }

        public void SetIsWritable(bool value)
        {
            _isWritable = value;
        }

        public DateTime GetCreationTime()
        {
            return _creationTime;
        }

        public void SetCreationTime(DateTime date)
        {
            _creationTime = date;
        }

        public DateTime GetLastModification()
        {
            return _lastModification;
        }

        public void SetLastModification(DateTime date)
        {
            _lastModification = date;
        }

        public long GetSize()
        {
            return _size;
        }

        public void SetSize(long length)
        {
            _size = length;
        }

        public string GetOwner()
        {
            return _owner;
        }

        public void SetOwner(string value)
        {
            _owner = value;
        }

        public string GetName()
        {
            return _name;
        }

        public void SetName(string value)
        {
            _name = value;
        }

        public string GetPath()
        {
            return _path;
        }

        public void SetPath(string value)
        {
            _path = value;
        }
    }
}
