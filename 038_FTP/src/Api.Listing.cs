using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ComponentPro.IO;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using FTP.Logic;
using FTP.Models;

namespace FTP
{
    /// <summary>
    /// Listing, item lookup and the connection test. Entries carry their server path as ID; the
    /// root is the server's "/", and an account whose home folder lies below an empty (unlistable)
    /// folder still shows the way down to it (AddHomeFolder).
    /// </summary>
    public partial class Api
    {
        public override Task<List<FileEntryBase>> GetFolderContent(FileEntryBase folder)
        {
            return Task.Run(() =>
            {
                var path = string.IsNullOrEmpty(folder.ID) ? folder.FullName : folder.ID;
                var entries = Process(() => GetClient().ListDirectory(path))
                    .Where(file => file.Name != "." && file.Name != "..")
                    .Select(file =>
                    {
                        var entry = GetDirectory(file);
                        // Some servers list bare names; the ID is always the full path.
                        if (string.IsNullOrEmpty(entry.GetId()) || !entry.GetId().StartsWith("/"))
                            entry.SetId(CommonHelper.PathCombine(path, file.Name));
                        return entry;
                    })
                    .ToList();

                AddHomeFolder(folder, entries);

                return entries.Select(entry => (FileEntryBase)new FileEntry(GetAccount().ID, entry)).ToList();
            });
        }

        protected override Task<FileEntryBase> GetItem(string id)
        {
            return Task.Run(() =>
            {
                var info = ReceiveInfo(id);
                return info == null ? null : (FileEntryBase)new FileEntry(GetAccount().ID, info);
            });
        }

        /// <summary>
        /// The item at a server path, or null when there is none.
        /// </summary>
        internal FtpFileObject ReceiveInfo(string path)
        {
            var info = Process(() => GetClient().GetItemInfo(path));
            if (info == null)
                return null;

            var item = GetDirectory(info);
            item.SetId(path);
            return item;
        }

        private FtpFileObject GetDirectory(string path)
        {
            return ReceiveInfo(path);
        }

        /// <summary>
        /// Logs on afresh with the account's current settings and lists the home folder (the
        /// server's current folder when the account names none).
        /// </summary>
        public Task TestConnection()
        {
            return Task.Run(() =>
            {
                var old = _ftpClient;
                _ftpClient = null;
                try
                {
                    old?.Dispose();
                }
                catch (Exception)
                {
                }

                Login();
                var home = GetAccount().HasHomePath() ? GetAccount().HomePath : "/";
                Process(() => GetClient().ListDirectory(home));
            });
        }
    }
}
