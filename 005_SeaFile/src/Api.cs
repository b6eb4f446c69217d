/*
 * Connects one account to a storage service on the account's host, where folders live inside
 * repositories and each entry ID has the form "repoId|path". A username and password are exchanged
 * for a token, which is stored on the account and attached by SignRequest. Listing the root
 * returns the repositories, and creating a folder at the root creates a new repository. The other
 * operations each send one signed HTTP request and build the resulting entry locally. The
 * exception is copy or move under a new name, which lists the destination before and after the
 * request, finds the entry that appeared and renames it.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using RalroRel;
using SeaFile.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SeaFile
{
    public class Api : ApiBase, IPasswordAuthorization
    {
        public Api(AccountBase acc) : base(acc)
        {
        }

        /// <summary>
        /// Trailing '/' is trimmed from the host so appending the path suffix never doubles the
        /// slash; both base URLs are rebuilt from the account on every access.
        /// </summary>
        private string BaseApiUrl => Account.Host.TrimEnd('/') + k.bl(208319692);

        private string BaseApi2Url => Account.Host.TrimEnd('/') + k.bl(208319740);

        /// <summary>
        /// The 'as' cast yields null when ServiceAccount is not this service's Account type.
        /// </summary>
        private Account Account => ServiceAccount as Account;

        public override TransferSupport MoveSupport => TransferSupport.NoDirectTransferBetweenAccounts;

        public override TransferSupport CopySupport => TransferSupport.NoDirectTransferBetweenAccounts;

        public override bool SupportNativeSearch => false;

        public override bool SupportSearchWithinFolder => false;

        public override bool ShareByLinkSupport => true;

        /// <summary>
        /// Authenticates lazily: the token cached on the account is reused until it is empty, so
        /// only the first request, or one after TestConnection clears it, triggers Authenticate.
        /// </summary>
        public override async Task SignRequest(HttpClient client)
        {
            if (string.IsNullOrEmpty(Account.AuthToken))
                await Authenticate();

            client.AddRequestHeader(k.bl(208320301), k.bl(208319681) + Account.AuthToken);
        }

        /// <summary>
        /// Sends the stored credentials, parses the token from the reply, writes it onto the
        /// account and passes the account to AccountsProvider.Instance.Update.
        /// </summary>
        private async Task Authenticate()
        {
            var api = this;

            // Username and password are URL-encoded before being concatenated into the request
            // body.
            var client = new HttpClient(api.BaseApi2Url + k.bl(208320195), k.bl(208320151), k.bl(208320244) + DalmeLio.Core.Misc.StringExtenders.UpperCaseUrlEncode(api.Account.Username) + k.bl(208320228) + DalmeLio.Core.Misc.StringExtenders.UpperCaseUrlEncode(api.Account.Password), k.bl(208320128));
            await client.GetResponseAsync(true);
            AuthResponse response = CommonHelper.ParseJsonObject<AuthResponse>(client.ResponseText);
            api.Account.AuthToken = response.Token;
            AccountsProvider.Instance.Update(api.Account);
        }

        public override async Task<List<FileEntryBase>> GetFolderContent(FileEntryBase folder)
        {
            // The root has no repository part, so it is answered by the repository list instead of
            // a directory request.
            if (folder.ID == GetRootDirectoryId())
                return await GetLibraries();

            // Example: "abc|/docs" gives repoId "abc" and path "/docs"; an ID that does not split
            // into exactly two parts yields an empty list rather than an error.
            var parts = folder.ID.Split('|');
            if (parts.Length != 2)
                return new List<FileEntryBase>();

            string repoId = parts[0];
            string path = parts[1];
            string url = $"{BaseApiUrl}{k.bl(208320018)}{repoId}{k.bl(208320000)}{path.UpperCaseUrlEncode()}{k.bl(208320457)}";
            var client = new HttpClient(url, k.bl(208320482));
            await SendSignedRequestAsync(client);

            // A null parse result or a missing entry list gives an empty list. Each child is
            // converted with repoId so its own ID again carries the repository.
            return (CommonHelper.ParseJsonObject<SeafileDirectory>(client.ResponseText)?.DirentList?
                .Select(d => d.ToFileEntryBase(repoId, ServiceAccount.ID)).ToList()) ?? new List<FileEntryBase>();
        }

        private async Task<List<FileEntryBase>> GetLibraries()
        {
            var url = $"{BaseApiUrl}{k.bl(208320018)}";
            var client = new HttpClient(url, k.bl(208320482));
            await SendSignedRequestAsync(client);

            var response = CommonHelper.ParseJsonObject<ReposResponse>(client.ResponseText);
            // Returns null, not an empty list, when the response cannot be parsed.
            return response?.Repos.Select(lib => lib.ToFileEntryBase(Account.ID)).ToList();
        }

        protected override Task<string> GetThumbnailUrl(FileEntryBase file)
        {
            // Only entries whose MimeType starts with the given prefix get a thumbnail; all
            // others, and IDs without exactly two parts, return null.
            if (string.IsNullOrEmpty(file.MimeType) || !file.MimeType.StartsWith(k.bl(208319720)))
                return Task.FromResult<string>(null);

            var parts = file.ID.Split('|');
            if (parts.Length != 2)
                return Task.FromResult<string>(null);

            string repoId = parts[0];
            string filePath = parts[1];
            // Only the URL is built here and no request is made; it starts from the bare host
            // rather than either base API URL.
            string thumbnailUrl = $"{Account.Host.TrimEnd('/')}{k.bl(208319636)}{repoId}{k.bl(208319625)}{filePath.UpperCaseUrlEncode()}{k.bl(208319676)}";
            return Task.FromResult(thumbnailUrl);
        }

        public override async Task<FileEntryBase> CreateDirectory(string name, FileEntryBase parent)
        {
            // Creating a folder at the root makes a new repository, because the root holds only
            // repositories.
            if (parent.ID == GetRootDirectoryId())
                return await CreateRepository(name);

            var parts = parent.ID.Split('|');
            string repoId = parts[0];
            string parentPath = parts[1];
            // The trailing '/' of parentPath is trimmed before the separator and name are
            // appended.
            string path = $"{parentPath.TrimEnd('/')}{k.bl(208320098)}{name}";

            string url = $"{BaseApiUrl}{k.bl(208320018)}{repoId}{k.bl(208320000)}{path.UpperCaseUrlEncode()}";
            var client = new HttpClient(url, k.bl(208320151), k.bl(208320049), k.bl(208320128));
            await SendSignedRequestAsync(client);

            // The entry is built locally from the request inputs, not from the server reply, so
            // LastModification is the local clock.
            return new FileEntry(Account.ID)
            {
                ID = repoId + k.bl(208320106) + path,
                Name = name,
                IsDirectory = true,
                Type = StorageEntryType.Folder,
                LastModification = DateTime.Now
            };
        }

        /// <summary>
        /// The new entry's ID joins the server-assigned repository ID with a fixed suffix, giving
        /// the ID of the new repository's top folder.
        /// </summary>
        private async Task<FileEntryBase> CreateRepository(string name)
        {
            var url = $"{BaseApi2Url}{k.bl(208320018)}";
            var body = $"{k.bl(208320039)}{name.UpperCaseUrlEncode()}{k.bl(208320467)}";
            var client = new HttpClient(url, k.bl(208320151), body, k.bl(208320128));
            await SendSignedRequestAsync(client);

            var response = CommonHelper.ParseJsonObject<CreateRepoResponse>(client.ResponseText);
            return new FileEntry(Account.ID)
            {
                ID = response.RepoId + k.bl(208320478),
                Name = name,
                IsDirectory = true,
                Type = StorageEntryType.Folder,
                LastModification = DateTime.Now
            };
        }

        public override async Task Remove(FileEntryBase item)
        {
            var parts = item.ID.Split('|');
            string repoId = parts[0];
            string path = parts[1];

            // A path equal to this value stands for a whole repository, which is deleted through
            // the repository endpoint instead.
            if (path == k.bl(208320098))
            {
                await RemoveRepository(repoId);
                return;
            }

            string type = item.IsDirectory ? k.bl(208320373) : k.bl(208320328);
            string url = $"{BaseApiUrl}{k.bl(208320018)}{repoId}{k.bl(208320098)}{type}{k.bl(208320383)}{path.UpperCaseUrlEncode()}";
            var client = new HttpClient(url, k.bl(208320360), string.Empty, k.bl(208320128));
            await SendSignedRequestAsync(client);

            var response = CommonHelper.ParseJsonObject<DeleteResponse>(client.ResponseText);
            // The delete counts as successful only when the reply carries a commit ID; an empty
            // one raises an exception.
            if (string.IsNullOrEmpty(response.CommitId))
                throw new Exception(k.bl(208320279));
        }

        /// <summary>
        /// The task is returned without awaiting, so failures surface to whoever awaits Remove.
        /// </summary>
        private Task RemoveRepository(string repoId)
        {
            var url = BaseApi2Url + k.bl(208320018) + repoId + k.bl(208320098);
            var client = new HttpClient(url, k.bl(208320360), string.Empty, k.bl(208320128));
            return SendSignedRequestAsync(client);
        }

        public override async Task Rename(FileEntryBase item, string name)
        {
            var parts = item.ID.Split('|');
            string repoId = parts[0];
            string path = parts[1];

            string type = item.IsDirectory ? k.bl(208320373) : k.bl(208320328);
            string url = $"{BaseApiUrl}{k.bl(208320018)}{repoId}{k.bl(208320098)}{type}{k.bl(208320383)}{path.UpperCaseUrlEncode()}";
            var body = k.bl(208320269) + name.UpperCaseUrlEncode();
            var client = new HttpClient(url, k.bl(208320151), body, k.bl(208320128));
            await SendSignedRequestAsync(client);

            // item.ID is updated in place to the parent path plus the new name, so the caller's
            // entry keeps pointing at the renamed item.
            string newPath = CommonHelper.PathCombine(path.GetParent(), name);
            item.ID = repoId + k.bl(208320106) + newPath;
        }

        /// <summary>
        /// The server copies the item under its original name; a different requested name is
        /// applied afterwards by renaming the new entry.
        /// </summary>
        public override async Task<FileEntryBase> Copy(FileEntryBase item, FileEntryBase destinationFolder, string name)
        {
            var sourceParts = item.ID.Split('|');
            var destParts = destinationFolder.ID.Split('|');

            string srcRepoId = sourceParts[0];
            string srcPath = sourceParts[1];
            string dstRepoId = destParts[0];
            string dstFolderPath = destParts[1];

            List<FileEntryBase> contentBefore = null;
            // The destination is listed beforehand only when a rename will be needed. When the
            // name is empty or unchanged, both extra listings are skipped.
            if (!string.IsNullOrEmpty(name) && name != item.Name)
                contentBefore = await GetFolderContent(destinationFolder);

            var requestBody = new CopyRequest
            {
                SrcRepoId = srcRepoId,
                SrcParentDir = srcPath.GetParent(),
                SrcDirents = new List<string> { item.Name },
                DstRepoId = dstRepoId,
                DstParentDir = dstFolderPath
            };
            string url = BaseApiUrl + k.bl(208320168);
            string body = requestBody.ToJsonString();
            var client = new HttpClient(url, k.bl(208320151), body, k.bl(208320077));
            await SendSignedRequestAsync(client);

            if (contentBefore != null)
            {
                var contentAfter = await GetFolderContent(destinationFolder);
                var newItem = FindNewItem(contentBefore, contentAfter, item);
                // The rename is skipped when no new entry is found or when the server already used
                // the requested name.
                if (newItem != null && newItem.Name != name)
                    await Rename(newItem, name);
            }

            // The returned entry is assembled locally: an empty name falls back to the source
            // name, and the size is copied from the source.
            string newName = !string.IsNullOrEmpty(name) ? name : item.Name;
            string newDestPath = dstFolderPath.TrimEnd('/') + k.bl(208320098) + newName;
            return new FileEntry(ServiceAccount.ID)
            {
                ID = dstRepoId + k.bl(208320106) + newDestPath,
                Name = newName,
                IsDirectory = item.IsDirectory,
                Type = item.IsDirectory ? StorageEntryType.Folder : StorageEntryType.File,
                LastModification = DateTime.Now,
                Size = item.Size
            };
        }

        /// <summary>
        /// Works like Copy, including the before-and-after listing and the follow-up rename, but
        /// updates the caller's item in place instead of returning a new entry.
        /// </summary>
        public override async Task Move(FileEntryBase item, FileEntryBase destinationFolder, string name)
        {
            var sourceParts = item.ID.Split('|');
            var destParts = destinationFolder.ID.Split('|');

            string srcRepoId = sourceParts[0];
            string srcPath = sourceParts[1];
            string dstRepoId = destParts[0];
            string dstFolderPath = destParts[1];

            List<FileEntryBase> contentBefore = null;
            if (!string.IsNullOrEmpty(name) && name != item.Name)
                contentBefore = await GetFolderContent(destinationFolder);

            var requestBody = new MoveRequest
            {
                SrcRepoId = srcRepoId,
                SrcParentDir = srcPath.GetParent(),
                SrcDirents = new List<string> { item.Name },
                DstRepoId = dstRepoId,
                DstParentDir = dstFolderPath
            };
            string url = BaseApiUrl + k.bl(208320423);
            string body = requestBody.ToJsonString();
            var client = new HttpClient(url, k.bl(208320151), body, k.bl(208320077));
            await SendSignedRequestAsync(client);

            if (contentBefore != null)
            {
                var contentAfter = await GetFolderContent(destinationFolder);
                var newItem = FindNewItem(contentBefore, contentAfter, item);
                if (newItem != null && newItem.Name != name)
                    await Rename(newItem, name);
            }

            string newName = !string.IsNullOrEmpty(name) ? name : item.Name;
            string newDestPath = dstFolderPath.TrimEnd('/') + k.bl(208320098) + newName;
            item.ID = dstRepoId + k.bl(208320106) + newDestPath;
            item.Name = newName;
        }

        /// <summary>
        /// Candidates are destination entries whose IDs were absent before the transfer. The first
        /// one with the same directory flag is chosen, and for files it must also have the same
        /// extension. Example: before {a.txt}, after {a.txt, b.png, b.txt}, original file x.txt →
        /// candidates b.png and b.txt, and ".txt" selects b.txt. Returns null when nothing new
        /// matches.
        /// </summary>
        private FileEntryBase FindNewItem(List<FileEntryBase> contentBefore, List<FileEntryBase> contentAfter, FileEntryBase originalItem)
        {
            var candidates = contentAfter
                .Where(a => !contentBefore.Any(b => b.ID == a.ID))
                .ToList();

            if (candidates.Count == 0)
                return null;

            string extension = originalItem.IsDirectory ? null : System.IO.Path.GetExtension(originalItem.Name);

            return candidates.FirstOrDefault(c =>
                c.IsDirectory == originalItem.IsDirectory &&
                (originalItem.IsDirectory || System.IO.Path.GetExtension(c.Name) == extension));
        }

        public override async Task<string> GetShareLink(FileEntryBase item)
        {
            var parts = item.ID.Split('|');
            string repoId = parts[0];
            string path = parts[1];

            string url = BaseApiUrl + k.bl(208320387);
            // The link is requested with both preview and download permission, and the type value
            // depends on whether the item is a directory.
            string body = new CreateShareLinkRequest
            {
                RepoId = repoId,
                Path = path,
                Type = item.IsDirectory ? k.bl(208320447) : k.bl(208320439),
                Permissions = new SharePermissions { CanPreview = true, CanDownload = true }
            }.ToJsonString();
            var client = new HttpClient(url, k.bl(208320151), body, k.bl(208320077));
            await SendSignedRequestAsync(client);

            var response = CommonHelper.ParseJsonObject<ShareLinkResponse>(client.ResponseText);
            // A missing reply or link yields an empty string rather than null.
            return response?.Link ?? string.Empty;
        }

        public override async Task<StorageQuota> GetQuota(FileEntryBase folder)
        {
            var url = BaseApi2Url + k.bl(208320492);
            var client = new HttpClient(url, k.bl(208320482));
            await SendSignedRequestAsync(client);

            var info = CommonHelper.ParseJsonObject<AccountInfo>(client.ResponseText);
            // A total from the server is used with usage defaulting to 0; without a total, the
            // constructor taking true is used.
            if (info?.Total != null)
                return new StorageQuota(info.Total.Value, info.Usage ?? 0);

            return new StorageQuota(true);
        }

        protected override string GetRootDirectoryId() => k.bl(208319660);

        /// <summary>
        /// Clearing the token makes SignRequest authenticate afresh before the root listing, so an
        /// old token cannot hide bad credentials. Any failure propagates as an exception.
        /// </summary>
        public async Task TestConnection()
        {
            Account.AuthToken = null;
            await GetFolderContent(GetRootFolder());
        }
    }
}
