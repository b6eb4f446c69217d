// Replacement for ComponentPro's file-transfer library (UltimateFtp/UltimateSftp, not served): the
// common file-system surface DalmeLio's FTP provider calls. The FTP client (Ftp) hands on to
// FluentFTP, the SFTP client (Sftp, in ComponentPro.Sftp) to SSH.NET. Only the called members.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace ComponentPro.IO
{
    /// <summary>
    /// One item of a remote listing.
    /// </summary>
    public interface IFileInfo
    {
        string Name { get; }
        string FullName { get; }
        long Length { get; }
        DateTime LastWriteTime { get; }
        DateTime LastAccessTime { get; }
        bool IsFile { get; }
        bool IsDirectory { get; }
        bool IsSymlink { get; }
    }

    public class FileInfoCollection : List<IFileInfo>
    {
    }

    public enum FileTransferType
    {
        Binary,
        Ascii
    }

    public class FileSystemProgressEventArgs : EventArgs
    {
        public FileSystemProgressEventArgs(long numberOfBytesTransferred, long totalBytes)
        {
            NumberOfBytesTransferred = numberOfBytesTransferred;
            TotalBytes = totalBytes;
        }

        /// <summary>
        /// Bytes of the current upload or download sent so far.
        /// </summary>
        public long NumberOfBytesTransferred { get; }

        public long TotalBytes { get; }
    }

    public delegate void FileSystemProgressEventHandler(object sender, FileSystemProgressEventArgs e);

    /// <summary>
    /// A connection to a remote file system: connect, authenticate, then work with paths.
    /// </summary>
    public interface IRemoteFileSystem : IDisposable
    {
        event FileSystemProgressEventHandler Progress;

        /// <summary>Milliseconds a connection or a reply may take.</summary>
        int Timeout { get; set; }
        /// <summary>Bytes per second, 0 for no limit.</summary>
        int MaxDownloadSpeed { get; set; }
        int MaxUploadSpeed { get; set; }
        FileTransferType TransferType { get; set; }
        Encoding Encoding { get; set; }

        void Connect(string host, int port);
        void Connect(string host, int port, ComponentPro.Net.SecurityMode securityMode);
        void Authenticate(string userName, string password);
        void Disconnect();
        string GetCurrentDirectory();
        FileInfoCollection ListDirectory(string path);
        /// <summary>The item at the path, or null when there is none.</summary>
        IFileInfo GetItemInfo(string path);
        void CreateDirectory(string path, bool createParents);
        void DeleteDirectory(string path, bool recursive);
        void DeleteFile(string path);
        void Rename(string path, string newPath);
        /// <summary>Writes <paramref name="length"/> bytes of the stream into the remote file from <paramref name="remoteOffset"/>.</summary>
        long UploadFile(Stream source, string remotePath, long remoteOffset, long length);
        /// <summary>Reads <paramref name="length"/> bytes of the remote file from <paramref name="remoteOffset"/> into the stream.</summary>
        long DownloadFile(string remotePath, Stream destination, long remoteOffset, long length);
    }

    /// <summary>
    /// What the FTP and SFTP clients share: settings, progress and the byte copy.
    /// </summary>
    public abstract class FileSystem : IRemoteFileSystem
    {
        private const int BufferSize = 64 * 1024;

        public event FileSystemProgressEventHandler Progress;

        public int Timeout { get; set; } = 30000;
        public int MaxDownloadSpeed { get; set; }
        public int MaxUploadSpeed { get; set; }
        public FileTransferType TransferType { get; set; } = FileTransferType.Binary;
        public Encoding Encoding { get; set; } = Encoding.UTF8;

        public abstract void Connect(string host, int port);
        public abstract void Connect(string host, int port, ComponentPro.Net.SecurityMode securityMode);
        public abstract void Authenticate(string userName, string password);
        public abstract void Disconnect();
        public abstract string GetCurrentDirectory();
        public abstract FileInfoCollection ListDirectory(string path);
        public abstract IFileInfo GetItemInfo(string path);
        public abstract void CreateDirectory(string path, bool createParents);
        public abstract void DeleteDirectory(string path, bool recursive);
        public abstract void DeleteFile(string path);
        public abstract void Rename(string path, string newPath);
        public abstract long UploadFile(Stream source, string remotePath, long remoteOffset, long length);
        public abstract long DownloadFile(string remotePath, Stream destination, long remoteOffset, long length);

        public virtual void Dispose()
        {
            try
            {
                Disconnect();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies up to <paramref name="length"/> bytes (all when negative), raising Progress and
        /// keeping to the speed limit (bytes per second, 0 for none).
        /// </summary>
        protected long Copy(Stream source, Stream target, long length, int maxSpeed)
        {
            var buffer = new byte[BufferSize];
            long total = 0;
            var clock = Stopwatch.StartNew();
            while (length < 0 || total < length)
            {
                var want = length < 0 ? buffer.Length : (int)Math.Min(buffer.Length, length - total);
                var read = source.Read(buffer, 0, want);
                if (read <= 0)
                    break;
                target.Write(buffer, 0, read);
                total += read;
                Progress?.Invoke(this, new FileSystemProgressEventArgs(total, length));
                if (maxSpeed > 0)
                {
                    var due = total * 1000L / maxSpeed - clock.ElapsedMilliseconds;
                    if (due > 0)
                        Thread.Sleep((int)Math.Min(due, int.MaxValue));
                }
            }
            return total;
        }

        protected static string ParentOf(string path)
        {
            var trimmed = path.TrimEnd('/');
            var slash = trimmed.LastIndexOf('/');
            return slash <= 0 ? "/" : trimmed.Substring(0, slash);
        }

        protected static string NameOf(string path)
        {
            var trimmed = path.TrimEnd('/');
            return trimmed.Substring(trimmed.LastIndexOf('/') + 1);
        }

        protected static string Combine(string folder, string name)
        {
            return folder.TrimEnd('/') + "/" + name;
        }
    }

    /// <summary>
    /// A listing item as both clients report it.
    /// </summary>
    public class RemoteFileInfo : IFileInfo
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public long Length { get; set; }
        public DateTime LastWriteTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public bool IsFile { get; set; }
        public bool IsDirectory { get; set; }
        public bool IsSymlink { get; set; }
    }
}
