/*
 * Adapts a remote storage service's v2 REST API, which is organised around mounts, to the ApiBase
 * file-provider contract. Every operation first resolves a mount id through GetMountIdAsync,
 * builds a URL under that mount with the item's escaped path as a query value, and sends it
 * through SendSignedRequestAsync with Basic credentials attached by SignRequest. Entry IDs are
 * full paths from the root "/", so listing, creating, copying and renaming build new IDs locally
 * by combining a parent path with a name rather than reading them from the response. Rename and
 * Move update the passed entry in place once the request returns.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalroRel;
using System;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using System.Collections.Generic;
using System.Linq;
using Koofr.Models;

namespace Koofr
{
    public class Api : ApiBase, IPasswordAuthorization
    {
        /// <summary>
        /// Mount id found by this instance; it is also written to account.MountId so the lookup
        /// request happens at most once while either value is set.
        /// </summary>
        string _mount;

        public Api(AccountBase acc)
            : base(acc)
        {
        }

        private Account account
        {
            get { return ServiceAccount as Account; }
        }

        public override TransferSupport CopySupport
        {
            get
            {
                return TransferSupport.Server | TransferSupport.Download;
            }
        }

        public override TransferSupport MoveSupport
        {
            get
            {
                return TransferSupport.Server | TransferSupport.Download;
            }
        }

        public override bool ShareByLinkSupport => true;
        public override bool ThumbnailsSupport => false;
        public override bool SupportNativeSearch => false;

        protected override string GetRootDirectoryId()
        {
            // IDs are paths, so the root is "/" and each child ID is derived from its parent's ID
            // with PathHelper.Combine.
            return "/";
        }

        public override Task SignRequest(HttpClient client)
        {
            // Credentials are rebuilt for every signed request as Base64 of UTF-8
            // "username:password"; for example "a:b" becomes "YTpi", giving the header "Basic
            // YTpi".
            string auth = Convert.ToBase64String(System.Text.UTF8Encoding.UTF8.GetBytes(account.Username + ":" + account.Password));
            client.AddRequestHeader("Authorization", "Basic " + auth);
            return Task.CompletedTask;
        }

        public async Task TestConnection()
        {
            // A connection counts as working only if a non-empty mount id can be found; a missing
            // or empty id throws.
            var id = await GetMountIdAsync();
            if (string.IsNullOrEmpty(id))
                throw new Exception("Unable to get default mount");
        }

        public async Task<string> GetMountIdAsync()
        {
            // A MountId stored on the account takes priority over the instance cache, so the
            // mounts list is fetched only when both are empty.
            if (!string.IsNullOrEmpty(account.MountId))
                return account.MountId;
            if (!string.IsNullOrEmpty(_mount))
                return _mount;

            var api = $"{Constants.API_URL}/api/v2/mounts";
            var request = new HttpClient(api);

            await SendSignedRequestAsync(request);
            // Takes the first mount flagged isPrimary, otherwise the first mount listed; if
            // "mounts" is absent or empty, the result is null, and that null is cached and
            // returned.
            var mounts = JObject.Parse(request.ResponseText)["mounts"]?.FirstOrDefault(x =>
                x["isPrimary"]?.Value<bool>() == true) ?? JObject.Parse(request.ResponseText)["mounts"]?.FirstOrDefault();

            _mount = mounts?["id"]?.ToString();
            account.MountId = _mount;
            return _mount;
        }

        public override async Task<List<FileEntryBase>> GetFolderContent(FileEntryBase folder)
        {
            var mountId = await GetMountIdAsync();
            // Uri.EscapeDataString encodes the path as a single query value, including its
            // slashes, so "/My Docs" is sent as "%2FMy%20Docs".
            var api = $"{Constants.API_URL}/api/v2/mounts/{mountId}/files/list?path={Escape(folder.ID)}";
            var request = new HttpClient(api);

            await SendSignedRequestAsync(request);
            
            var jObject = JObject.Parse(request.ResponseText);
            // A response without "files" yields an empty list instead of null.
            var files = jObject["files"]?.ToObject<List<KoofrFile>>() ?? new List<KoofrFile>();

            return files.Select(f => (FileEntryBase)new FileEntry(account.ID)
            {
                // ID and FullName hold the same value, the folder's path combined with the name
                // the server returned.
                ID = PathHelper.Combine(folder.ID, f.name),
                Name = f.name,
                FullName = PathHelper.Combine(folder.ID, f.name),
                IsDirectory = f.type == "dir",
                Type = f.type == "dir" ? StorageEntryType.Folder : StorageEntryType.File,
                Size = f.size,
            }).ToList();
        }

        public override async Task<FileEntryBase> CreateDirectory(string name, FileEntryBase parent)
        {
            var mountId = await GetMountIdAsync();
            var api = $"{Constants.API_URL}/api/v2/mounts/{mountId}/files/folder?path={Escape(parent.ID)}";
            // The parent path goes in the query string and the new folder's name goes in the JSON
            // body.
            var data = new JObject(new JProperty("name", name)).ToString();
            var request = new HttpClient(api, "POST", data, "application/json");

            await SendSignedRequestAsync(request);
            // The returned entry is built from the inputs, not from the response, so it carries no
            // size.
            return new FileEntry(account.ID)
            {
                ID = PathHelper.Combine(parent.ID, name),
                Name = name,
                FullName = PathHelper.Combine(parent.ID, name),
                IsDirectory = true,
                Type = StorageEntryType.Folder,
            };
        }

        public override async Task Remove(FileEntryBase item)
        {
            var mountId = await GetMountIdAsync();
            var api = $"{Constants.API_URL}/api/v2/mounts/{mountId}/files/remove?path={Escape(item.ID)}";
            var request = new HttpClient(api, "DELETE");

            await SendSignedRequestAsync(request);
        }

        public override async Task Rename(FileEntryBase item, string name)
        {
            var mountId = await GetMountIdAsync();
            // Renaming is a move to a new name within the same parent path.
            var newPath = PathHelper.Combine(PathHelper.GetParent(item.ID), name);
            await SendMoveRequestAsync("move", mountId, item.ID, newPath);
            // The entry is updated only after the awaited request returns, so an exception from
            // the request leaves it unchanged.
            item.ID = newPath;
            item.Name = name;
        }

        public override async Task<FileEntryBase> Copy(FileEntryBase item, FileEntryBase destinationFolder, string name = null)
        {
            var mountId = await GetMountIdAsync();
            // A null name keeps the source item's name at the destination.
            var newName = name ?? item.Name;
            var newPath = PathHelper.Combine(destinationFolder.ID, newName);
            await SendMoveRequestAsync("copy", mountId, item.ID, newPath);
            // Type and size are copied from the source item rather than read back from the server.
            return new FileEntry(account.ID)
            {
                ID = newPath,
                Name = newName,
                FullName = newPath,
                IsDirectory = item.IsDirectory,
                Type = item.IsDirectory ? StorageEntryType.Folder : StorageEntryType.File,
                Size = item.Size,
            };
        }

        public override async Task Move(FileEntryBase item, FileEntryBase destinationFolder, string name = null)
        {
            var mountId = await GetMountIdAsync();
            var newPath = PathHelper.Combine(destinationFolder.ID, name ?? item.Name);
            await SendMoveRequestAsync("move", mountId, item.ID, newPath);
            item.ID = newPath;
        }

        /// <summary>
        /// op is "copy" or "move"; the source path goes in the query and the destination in the
        /// body, with toMountId equal to the source mount so the transfer stays within one mount.
        /// </summary>
        private async Task SendMoveRequestAsync(string op, string mountId, string from, string to)
        {
            var api = $"{Constants.API_URL}/api/v2/mounts/{mountId}/files/{op}?path={Escape(from)}";

            var data = new JObject(
                new JProperty("toMountId", mountId),
                new JProperty("toPath", to)).ToString();

            var request = new HttpClient(api, "PUT", data, "application/json");
            await SendSignedRequestAsync(request);
        }

        public override async Task<StorageQuota> GetQuota(FileEntryBase folder)
        {
            var mountId = await GetMountIdAsync();
            var api = $"{Constants.API_URL}/api/v2/mounts/{mountId}";
            var request = new HttpClient(api);

            await SendSignedRequestAsync(request);

            var mount = JObject.Parse(request.ResponseText);
            // Space values are treated as mebibytes and converted to bytes; for example spaceTotal
            // 10240 gives 10240 × 1048576 = 10737418240 bytes. Missing fields count as 0, and the
            // folder argument does not affect the result.
            var total = (mount["spaceTotal"]?.Value<long>() ?? 0) * 1048576;
            var used = (mount["spaceUsed"]?.Value<long>() ?? 0) * 1048576;
            return new StorageQuota(total, used);
        }

        public override async Task<string> GetShareLink(FileEntryBase item)
        {
            var mountId = await GetMountIdAsync();
            
            var api = $"{Constants.API_URL}/api/v2/mounts/{mountId}/links";
            var data = new JObject(
                new JProperty("path", item.ID)).ToString();
            
            var request = new HttpClient(api, "POST", data, "application/json");
            await SendSignedRequestAsync(request);
            
            var response = JObject.Parse(request.ResponseText);
            // Returns null when the response has no "url" field.
            return response["url"]?.ToString();
        }

        private static string Escape(string value)
        {
            return Uri.EscapeDataString(value);
        }
    }
}
