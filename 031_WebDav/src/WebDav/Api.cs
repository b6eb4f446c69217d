/*
 * Adapts a WebDAV server to the app's storage-service base class. Each operation builds a target
 * URL by escaping a name and joining it to a folder entry's ID, then calls the shared client.
 * Results come back either as new FileEntry objects tagged with the account ID or as updated IDs
 * on the passed-in item. The client is created from the account's host and credentials on first
 * use and cached for later calls.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using RalroRel;
using RalroRel.Models;
using WebDav.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WebDav
{
    public class Api : ApiBase, IPasswordAuthorization
    {
        /// <summary>
        /// Cached client; built lazily by GetClient and replaced by TestConnection.
        /// </summary>
        private WebDavClient client;

        public Api(AccountBase acc)
            : base(acc)
        {
        }

        public override TransferSupport CopySupport => TransferSupport.Both;

        public override TransferSupport MoveSupport => TransferSupport.Both;

        private Account GetAccount()
        {
            return this.ServiceAccount as Account;
        }

        public override bool ThumbnailsSupport => false;

        /// <summary>
        /// Builds the client only on the first call. Later edits to the account's host or
        /// credentials have no effect until TestConnection replaces the cached instance.
        /// </summary>
        internal WebDavClient GetClient()
        {
            if (this.client != null)
            {
                return this.client;
            }

            var cred = new AuthCredentials(this.GetAccount().Username, this.GetAccount().Password, this.GetAccount().AuthType);
            this.client = new WebDavClient(this.GetAccount().Host, cred);
            return this.client;
        }

        /// <summary>
        /// The root folder's ID is the account's host string, so entry IDs under it are URLs that
        /// can carry the server prefix CompareFUIDs strips.
        /// </summary>
        protected override string GetRootDirectoryId()
        {
            return this.GetAccount().Host;
        }

        /// <summary>
        /// EscapeDataString keeps a name such as "a/b c" as a single path segment ("a%2Fb%20c")
        /// instead of adding a level.
        /// </summary>
        public override async Task<FileEntryBase> CreateDirectory(string name, FileEntryBase parent)
        {
            var encodedName = Uri.EscapeDataString(name);
            string uriString = DalmeLio.Core.Misc.CommonHelper.PathCombine(parent.ID, encodedName);

            String id = await this.GetClient().ResolveBaseAsync(uriString);
            FeedEntry res = await this.GetClient().GetEntryFromPathAsync(id);
            return new FileEntry(this.GetAccount().ID, res);
        }

        public override async Task<List<FileEntryBase>> GetFolderContent(FileEntryBase folder)
        {
            var entries = await this.GetClient().ListEntriesAsync(folder.ID);
            // Removes any listed entry whose ID matches the listed folder's own ID, so the folder
            // does not show up as its own child.
            return entries.Select(e => new FileEntry(this.GetAccount().ID, e)).Where(f => !this.CompareFUIDs(f, folder)).ToList<FileEntryBase>();
        }

        private Boolean CompareFUIDs(FileEntry fe1, FileEntryBase fe2)
        {
            String fid1 = fe1.ID;
            String fid2 = fe2.ID;

            if (fid1.StartsWith(this.GetClient().Server))
            {
                fid1 = fid1.Substring(this.GetClient().Server.Length);
            }

            if (fid2.StartsWith(this.GetClient().Server))
            {
                fid2 = fid2.Substring(this.GetClient().Server.Length);
            }

            fid1 = Uri.UnescapeDataString(fid1.TrimEnd('/'));
            fid2 = Uri.UnescapeDataString(fid2.TrimEnd('/'));

            return fid1 == fid2;
        }

        public override async Task<StorageQuota> GetQuota(FileEntryBase folder)
        {
            FeedEntry res = await this.GetClient().GetRootEntryAsync();

            // If either value is missing, a quota built with true is returned instead of figures.
            if (res.GetRevision() == null || res.GetId() == null)
            {
                return new StorageQuota(true);
            }

            long total = res.GetRevision().Value + res.GetId().Value;
            long used = res.GetId().Value;
            return new StorageQuota(total, used);
        }

        public override async Task Move(FileEntryBase item, FileEntryBase destinationFolder, string name)
        {
            // A null name keeps the item's current name, so only the parent folder changes.
            var encodedName = Uri.EscapeDataString(name ?? item.Name);
            string uriString = DalmeLio.Core.Misc.CommonHelper.PathCombine(destinationFolder.ID, encodedName);

            if (item.IsDirectory)
            {
                // The item is updated in place with the ID the client returns, so callers holding
                // the entry see its new location.
                item.ID = await this.GetClient().CreateFolderAsync(item.ID, uriString);
            }
            else
            {
                item.ID = await this.GetClient().RenameAsync(item.ID, uriString);
            }
        }

        public override async Task<FileEntryBase> Copy(FileEntryBase item, FileEntryBase destinationFolder, string name)
        {
            // As in Move and CreateDirectory, the name is escaped before joining.
            string uriString = DalmeLio.Core.Misc.CommonHelper.PathCombine(destinationFolder.ID, Uri.EscapeDataString(name ?? item.Name));

            // A new entry is read back from the destination URL, so the returned object reflects
            // the server's copy rather than the source item.
            FeedEntry res;
            if (item.IsDirectory)
            {
                await this.GetClient().PutAsync(item.ID, uriString);
                res = await this.GetClient().GetEntryFromPathAsync(uriString);
            }
            else
            {
                await this.GetClient().PostAsync(item.ID, uriString);
                res = await this.GetClient().GetEntryAsync(uriString);
            }
            return new FileEntry(this.GetAccount().ID, res);
        }

        public override Task Remove(FileEntryBase item)
        {
            if (item.IsDirectory)
            {
                return this.GetClient().CheckAsync(item.ID);
            }
            // The client task is returned without awaiting, so any failure surfaces to the
            // caller's await.
            return this.GetClient().PingAsync(item.ID);
        }

        public override async Task Rename(FileEntryBase item, string name)
        {
            // Only the last path segment changes: the new escaped name is joined to the parent of
            // the current ID.
            string newName = DalmeLio.Core.Misc.CommonHelper.PathCombine(DalmeLio.Core.Misc.CommonHelper.GetParent(item.ID), Uri.EscapeDataString(name));

            if (item.IsDirectory)
            {
                item.ID = await this.GetClient().CreateFolderAsync(item.ID, newName);
            }
            else
            {
                item.ID = await this.GetClient().RenameAsync(item.ID, newName);
            }
        }

        public override Task SignRequest(HttpClient client)
        {
            AuthCredentials credential = this.GetClient().GetCredentials();
            if (credential == null)
            {
                return Task.CompletedTask;
            }
            client.Credentials = credential;
            credential.GetAuthType();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Rebuilds the client from the current account settings, then lists the root folder. Any
        /// failure from that listing propagates to the caller as the test result.
        /// </summary>
        public async Task TestConnection()
        {
            AuthCredentials credentials = new AuthCredentials(this.GetAccount().Username, this.GetAccount().Password, this.GetAccount().AuthType);
            this.client = new WebDavClient(this.GetAccount().Host, credentials);

            await this.GetFolderContent(this.GetRootFolder());

            return;
        }
    }
}
