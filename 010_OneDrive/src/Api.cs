/*
 * Connects a storage account to OneDrive through Microsoft Graph, handling OAuth sign-in, token
 * refresh and file operations such as listing, copy, move, rename, delete, folder creation,
 * search, share links and quota. Sign-in goes in order: GetAuthorizationUrl builds the login URL,
 * the redirect reaches the local HTTP server, and ExchangeAuthToken trades the code for tokens and
 * then stores the drive id and root folder id on the Account. Most later URLs depend on those
 * stored ids, and GetRootDirectoryId is built from the drive id. The shared state is the Account
 * cast from ServiceAccount, which holds the tokens, the drive and root ids, and the account type
 * that selects the consumer or organization login endpoint.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalroRel;
using OneDrive.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using OneDrive.Models;

namespace OneDrive
{
    public class Api : ApiBase, ITokenRefresh, IOAuthorization
    {
        /// <summary>
        /// Client id sent both in the authorize URL and in every token request, so all of them
        /// identify the same app registration.
        /// </summary>
        const string ConsumerKey = "YOUR_CLIENT_ID";
        /// <summary>
        /// offline_access asks the token endpoint for a refresh token, which RefreshToken later
        /// sends back.
        /// </summary>
        static readonly string[] Scopes = ["offline_access", "Files.ReadWrite.All"];
        /// <summary>
        /// The same value goes into both the authorize URL and the code exchange, because OAuth
        /// rejects a code exchange whose redirect_uri differs from the one used to authorize.
        /// </summary>
        string RedirectUri
        {
            get
            {
                // The add-account wizard's handler ("AddAccount") receives the redirect on its GET /save.
                return $"{RalroRel.HttpServer.HttpServer.Url}/AddAccount/save";
            }
        }

        public Api(AccountBase acc) : base(acc)
        {

        }

        /// <summary>
        /// Every Graph request URL in this class starts with this value, so overriding it redirects
        /// all calls at once.
        /// </summary>
        public virtual string BaseUri
        {
            get
            {
                return Endpoints.GraphUrl;
            }
        }

        public override TransferSupport MoveSupport
        {
            get
            {
                return TransferSupport.Full;
            }
        }

        public override TransferSupport CopySupport
        {
            get
            {
                return TransferSupport.Full;
            }
        }

        public override bool ShareByLinkSupport
        {
            get
            {
                return true;
            }
        }

        public override bool SupportNativeSearch
        {
            get
            {
                return true;
            }
        }

        public override bool SupportSearchWithinFolder
        {
            get
            {
                return false;
            }
        }

        public override bool SupportsItemIdReference
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The cast uses "as", so a ServiceAccount of another type yields null here and the first
        /// member access then throws NullReferenceException.
        /// </summary>
        private Account Account
        {
            get
            {
                return ServiceAccount as Account;
            }
        }

        /// <summary>
        /// No network call is made; the URL is only assembled and wrapped in a completed task. The
        /// state value comes back unchanged on the redirect, and prompt=select_account makes the
        /// login page show the account picker.
        /// </summary>
        public virtual Task<string> GetAuthorizationUrl(string state)
        {
            var sb = new StringBuilder($"{GetOAuthUri()}/authorize?");
            sb.AppendFormat($"response_type=code");
            sb.Append($"&scope={GetScopeString()}");
            sb.Append($"&{"client_id"}={ConsumerKey}");
            sb.Append($"&{"redirect_uri"}={RedirectUri.UpperCaseUrlEncode()}");
            sb.Append($"&{"state"}={state}");
            sb.Append($"&{"prompt"}={"select_account"}");
            return Task.FromResult(sb.ToString());
        }

        private string GetScopeString()
        {
            // Each scope is appended with a trailing space, TrimEnd drops the last one, and
            // slashes become %2F; for example the two scopes give "offline_access
            // Files.ReadWrite.All".
            return Scopes.Aggregate(string.Empty, (current, item) => current + (item + " ")).TrimEnd().Replace("/", "%2F");
        }

        /// <summary>
        /// Only param[0] is used, as the authorization code; a null or empty array throws before
        /// any request is sent. The request goes out unsigned because no access token exists yet.
        /// </summary>
        public virtual async Task ExchangeAuthToken(params string[] param)
        {
            if (param == null || param.Length == 0)
            {
                throw new Exception("No parameters in callback");
            }

            StringBuilder sb = new StringBuilder($"client_id={ConsumerKey}");
            sb.Append($"&scope={GetScopeString()}");
            sb.Append($"&code={param[0]}");
            sb.Append($"&redirect_uri={RedirectUri.UpperCaseUrlEncode()}");
            sb.Append("&grant_type=authorization_code");
            string qstring = sb.ToString();

            HttpClient client = new HttpClient(GetOAuthUri() + "/token", "POST", qstring, "application/x-www-form-urlencoded");
            await SendUnsignedRequestAsync(client);

            // The parsed tokens replace the old ones before the next two calls, since those calls
            // are signed. DriveId must be stored before RetrieveRootFolderId runs, because that
            // method builds its URL from Account.DriveId.
            Account.Tokens = CommonHelper.ParseJsonObject<OAuthTokens>(client.ResponseText);

            //get drive id
            Account.DriveId = await RetrieveDriveId();
            //get root id
            Account.RootDirId = await RetrieveRootFolderId();
        }

        /// <summary>
        /// Posts a refresh_token grant to the same token endpoint as the code exchange, and the
        /// parsed response replaces Account.Tokens as a whole.
        /// </summary>
        public async Task RefreshToken()
        {
            StringBuilder sb = new StringBuilder("");
            sb.AppendFormat("client_id={0}", ConsumerKey);
            sb.AppendFormat("&scope={0}", GetScopeString());
            sb.AppendFormat("&refresh_token={0}", Account.Tokens.RefreshToken);
            sb.AppendFormat("&grant_type=refresh_token");
            string qstring = sb.ToString();

            HttpClient client = new HttpClient(GetOAuthUri() + "/token", "POST", qstring, "application/x-www-form-urlencoded");
            await client.GetResponseAsync(true);

            Account.Tokens = CommonHelper.ParseJsonObject<OAuthTokens>(client.ResponseText);
        }

        /// <summary>
        /// The Prefer header asks Graph to run the copy asynchronously, so the response carries a
        /// monitor URL in its Location header instead of the new item.
        /// </summary>
        public override async Task<FileEntryBase> Copy(FileEntryBase item, FileEntryBase destinationFolder, string name)
        {
            string url = this.BaseUri + "/drive/items/" + item.ID + "/copy";
            JObject jo;

            // The root's ID is the path "/drives/{driveId}/root" rather than an item id, so
            // parentReference gets the stored RootDirId instead.
            if (destinationFolder.ID == GetRootDirectoryId())
            {
                jo =
                new JObject()
                {
                    { "name", name ?? item.Name },
                    { "parentReference", new JObject() { { "id", Account.RootDirId } } }
                };
            }
            else
            {
                jo =
                new JObject()
                {
                    { "name", name ?? item.Name },
                    { "parentReference", new JObject() { { "id", destinationFolder.ID } } }
                };
            }

            HttpClient client = new HttpClient(url, "POST", jo.ToString(), "application/json");
            client.AddRequestHeader("Prefer", "respond-async");
            await SendSignedRequestAsync(client);
            var locationUri = client.ResponseHeaders["Location"];

            // Poll the monitor URL from the Location header until the status is "completed". A
            // "failed" status throws. There is no timeout, so a copy that never completes keeps
            // this loop running, and Thread.Sleep blocks the calling thread between polls.
            string destinationId = null;
            while (destinationId == null)
            {
                client = new HttpClient(locationUri, "GET");
                // The monitor URL is requested without the bearer header.
                await SendUnsignedRequestAsync(client);
                var operationStatus = CommonHelper.ParseJsonObject<OperationStatus>(client.ResponseText);
                if (operationStatus.Status == "completed")
                    destinationId = operationStatus.ResourceId;
                else if (operationStatus.Status == "failed")
                    throw new Exception("Copy operation failed");
                else
                    System.Threading.Thread.Sleep(300);
            }

            // The monitor only supplies the new item's id, so the full item is fetched to build
            // the returned entry.
            return (await GetItemDetails(destinationId)).ToFileEntryBase(Account.ID);
        }

        /// <summary>
        /// Setting conflictBehavior to "rename" makes Graph pick a new name when a sibling already
        /// has this one, rather than failing. For the root, the ID is already a path, so the URL
        /// becomes BaseUri + "/drives/{driveId}/root/children".
        /// </summary>
        public override async Task<FileEntryBase> CreateDirectory(string name, FileEntryBase parent)
        {
            var jo = new JObject() { { "name", name }, { "folder", new JObject() }, { "@microsoft.graph.conflictBehavior", "rename" } };

            string url = this.BaseUri + "/drive/items/" + parent.ID + "/children";
            if (parent.ID == GetRootDirectoryId())
                url = this.BaseUri + GetRootDirectoryId() + "/children";
            HttpClient client = new HttpClient(url, "POST", jo.ToString(), "application/json");
            await SendSignedRequestAsync(client);

            return CommonHelper.ParseJsonObject<FileObject>(client.ResponseText).ToFileEntryBase(Account.ID);
        }

        public async Task<EditLink> GetEditLink(FileEntryBase item, DocEditOpenMode mode)
        {
            // Edit mode: use the item's own web URL.
            if (mode == DocEditOpenMode.Edit)
            {
                var details = await GetItemDetails(item.ID);
                return new EditLink(details.WebUrl, null, null);
            }
            // Other modes: prefer an existing anonymous link, otherwise create one.
            try
            {
                var anon = await FindAnonymousEditLink(item.ID);
                if (anon != null)
                    return new EditLink(anon, null, null);
                // The second tuple value is the new permission's id, so the caller can later
                // remove the link with RevokeSharePermission.
                var rawLink = await CreateShareLink(item, "embed");
                return new EditLink(rawLink.Item1, item.ID, rawLink.Item2);
            }
            catch (Exception)
            {

            }
            // Fall back to a view link on the remote item the entry refers to.
            var itemDetails = await GetItemDetails(item.ID);
            // This fallback runs when the lookup or the embed link throws, and it targets the item
            // that the entry's RemoteItem points to.
            var remoteEntry = itemDetails.RemoteItem.ToFileEntryBase(Account.ID);
            var sh = await CreateShareLink(remoteEntry, "view");
            return new EditLink(sh.Item1, remoteEntry.ID, sh.Item2);
        }

        /// <summary>
        /// Deletes one permission by its id, for example the id returned with an embed link from
        /// GetEditLink.
        /// </summary>
        public async Task RevokeSharePermission(string itemId, string permissionId)
        {
            var revokeClient = new HttpClient($"{this.BaseUri}/drive/items/{itemId}/permissions/{permissionId}", "DELETE");
            await SendSignedRequestAsync(revokeClient);
        }

        /// <summary>
        /// Finds an "anyone with the link" permission that allows editing on the
        /// given item and returns its link URL.
        /// </summary>
        private async Task<string> FindAnonymousEditLink(string itemId)
        {
            var perms = await ListPermissions(itemId);
            // Returns null when no permission matches, so GetEditLink then creates a new link.
            return perms.FirstOrDefault(p => p.Link != null
                && p.Link.Scope == "anonymous"
                && p.GrantedTo == null            // anyone-with-the-link, not granted to a user/group
                && p.Roles != null
                && (p.Roles.Contains("write") || p.Roles.Contains("edit") || p.Roles.Contains("owner")))?.Link?.WebUrl;
        }

        /// <summary>
        /// A response that parses to null or has no value list gives an empty list, so
        /// FindAnonymousEditLink finds nothing instead of throwing.
        /// </summary>
        private async Task<List<ShareLinkResult>> ListPermissions(string itemId)
        {
            var getClient = new HttpClient($"{this.BaseUri}/drive/items/{itemId}/permissions", "GET");
            await SendSignedRequestAsync(getClient);
            var permissions = CommonHelper.ParseJsonObject<PermissionList>(getClient.ResponseText);
            return permissions?.Value ?? new List<ShareLinkResult>();
        }

        /// <summary>
        /// Three URL shapes are used: the root path ID is appended directly, an item shared from
        /// another drive is listed through its remote drive id and item id, and any other folder
        /// uses its own item id. The casts throw InvalidCastException for an entry that is not a
        /// FileEntry.
        /// </summary>
        public override Task<List<FileEntryBase>> GetFolderContent(FileEntryBase folder)
        {
            if (folder.ID == GetRootDirectoryId())
                return ListFiles(BaseUri + folder.ID + "/children");
            else if (((FileEntry)folder).RemoteItem != null)
            {
                var realFolder = ((FileEntry)folder);
                return ListFiles(this.BaseUri + "/drives/" + realFolder.RemoteItem.Parent.DriveId + "/items/" + realFolder.RemoteItem.Id + "/children");
            }
            else
                return ListFiles(BaseUri + "/drive/items/" + folder.ID + "/children");
        }

        /// <summary>
        /// The folder argument is not used; the quota always comes from the account's drive.
        /// </summary>
        public override async Task<StorageQuota> GetQuota(FileEntryBase folder)
        {
            string url = this.BaseUri + "/drives/" + GetDriveId();
            HttpClient client = new HttpClient(url, "GET");
            await SendSignedRequestAsync(client);

            var driveInfo = CommonHelper.ParseJsonObject<DriveInfo>(client.ResponseText);

            return new StorageQuota(driveInfo.DriveQuota.Total, driveInfo.DriveQuota.Used);

        }

        public override async Task<string> GetShareLink(FileEntryBase item)
        {
            var sh = await CreateShareLink(item, "view");
            return sh.Item1;
        }

        /// <summary>
        /// Only the "special_photos" id is handled; any other id returns null itself rather than a
        /// task.
        /// </summary>
        public override Task<List<FileEntryBase>> GetSpecialFolderContent(FileEntryBase folder)
        {
            if (folder.ID == "special_photos")
                return ListFiles(BaseUri + "/special/photos/children");
            else
                return null;
        }

        /// <summary>
        /// One PATCH changes the name and the parent together, and name falls back to the current
        /// name when null. The root is handled the same way as in Copy.
        /// </summary>
        public override async Task Move(FileEntryBase item, FileEntryBase destinationFolder, string name)
        {
            string url = $"{BaseUri}/drive/items/{item.ID}";
            JObject jo = null;

            if (destinationFolder.ID == GetRootDirectoryId()) //special case for root
            {
                jo =
                new JObject(
                    new JProperty("name", name ?? item.Name),
                    new JProperty("parentReference",
                        new JObject(
                            new JProperty("id", Account.RootDirId))));
            }
            else
            {
                jo =
                new JObject(
                    new JProperty("name", name ?? item.Name),
                    new JProperty("parentReference",
                        new JObject(
                            new JProperty("id", destinationFolder.ID))));
            }
            var reqBytes = jo.ToString();
            HttpClient client = new HttpClient(url, "PATCH", reqBytes, "application/json");
            await SendSignedRequestAsync(client);
        }

        public override async Task Remove(FileEntryBase item)
        {
            string url = this.BaseUri + "/drive/items/" + item.ID;
            HttpClient client = new HttpClient(url, "DELETE");
            await SendSignedRequestAsync(client);
        }

        /// <summary>
        /// The PATCH body carries only "name", so the parent folder stays the same.
        /// </summary>
        public override async Task Rename(FileEntryBase item, string name)
        {
            string url = this.BaseUri + "/drive/items/" + item.ID;
            string reqBytes = new JObject() { { "name", name } }.ToString();
            HttpClient client = new HttpClient(url, "PATCH", reqBytes, "application/json");
            await SendSignedRequestAsync(client);
        }

        public override Task<List<FileEntryBase>> Search(FileEntryBase directory, string q)
        {
            // Single quotes are doubled so they stay inside the quoted OData string and the result
            // is then percent-encoded. For example, Bob's becomes Bob''s and then Bob%27%27s. A
            // null query searches for an empty string.
            string qs = Uri.EscapeDataString(q?.Replace("'", "''") ?? string.Empty);
            string restFolder = BaseUri + "/drive/root/search(q='" + qs + "')";
            if (directory.ID != GetRootDirectoryId() && Account.OneDriveAccountType == OneDriveAccountType.Personal)
                restFolder = BaseUri + "/drive/items/" + directory.ID + "/search(q='" + qs + "')";
            else if (directory.ID != GetRootDirectoryId() && Account.OneDriveAccountType == OneDriveAccountType.WorkSchool)
            {
                //work/school has a bug with searching in a folder that is not the root
                restFolder = BaseUri + "/drives/" + Account.DriveId + "/root/search(q='" + qs + "')";
            }
            // Searching from the root uses the drive root for both account types, and a work or
            // school search outside the root still covers the whole drive by its DriveId.
            return ListFiles(restFolder);
        }

        /// <summary>
        /// Attaches the current access token as a bearer header, so it must be called after the
        /// tokens have been set.
        /// </summary>
        public override Task SignRequest(HttpClient client)
        {
            client.AddRequestHeader("Authorization", "Bearer " + Account.Tokens.AccessToken);
            return Task.CompletedTask;
        }

        async Task<string> RetrieveDriveId()
        {
            // The /drive response is parsed as a list of drives, and a missing list or no drives
            // leaves the result null.
            var url = string.Concat(this.BaseUri, "/drive");
            var client = new HttpClient(url, "GET");
            await SendSignedRequestAsync(client);

            var driveInfo = CommonHelper.ParseJsonObject<GetDrivesResponse>(client.ResponseText);
            // Prefers the drive of type "personal", otherwise takes the first drive returned.
            return (driveInfo?.Value.FirstOrDefault(d => d.DriveType == "personal") ?? driveInfo?.Value.FirstOrDefault())?.Id;
        }

        async Task<string> RetrieveRootFolderId()
        {
            // Depends on Account.DriveId already being set, which ExchangeAuthToken ensures by
            // awaiting RetrieveDriveId first.
            var url = string.Concat(this.BaseUri, "/drives/", Account.DriveId, "/root");
            var client = new HttpClient(url, "GET");
            await SendSignedRequestAsync(client);

            return CommonHelper.ParseJsonObject<FileObject>(client.ResponseText).Id;
        }

        protected override async Task<FileEntryBase> GetItem(string id)
        {
            var itemDetails = await GetItemDetails(id);
            return itemDetails.ToFileEntryBase(Account.ID);
        }

        string GetDriveId()
        {
            return Account.DriveId;
        }

        /// <summary>
        /// Returns a path rather than an item id, for example "/drives/abc/root" for drive "abc".
        /// Several methods therefore compare an ID against this value and either append it to
        /// BaseUri or substitute RootDirId.
        /// </summary>
        protected override string GetRootDirectoryId()
        {
            return "/drives/" + GetDriveId() + "/root";
        }

        /// <summary>
        /// Only image MIME types get a URL, built from the first thumbnail set at the 512x512 size;
        /// any other type gets null.
        /// </summary>
        protected override Task<string> GetThumbnailUrl(FileEntryBase file)
        {
            if (!file.MimeType.StartsWith("image/"))
                return Task.FromResult((string)null);
            return Task.FromResult($"{BaseUri}/drive/items/{file.ID}/thumbnails/0/c512x512");
        }

        protected override void ThrowExceptionIfNeeded(string clientResponseText)
        {
            // Only text that begins exactly with {"error" is treated as an error, and null text
            // never throws.
            if (clientResponseText?.StartsWith("{\"error\"") == true)
                throw new HttpRequestExceptionEx(clientResponseText);
        }

        /// <summary>
        /// The account type chooses the tenant segment of the login URL, which is used for both
        /// authorization and token requests.
        /// </summary>
        private string GetOAuthUri()
        {
            if (Account.OneDriveAccountType == OneDriveAccountType.Personal)
                return Endpoints.LoginUrl + "/consumers/oauth2/v2.0";
            else
                return Endpoints.LoginUrl + "/organizations/oauth2/v2.0";
        }

        private async Task<FileObject> GetItemDetails(string itemId)
        {
            string url = $"{BaseUri}/drive/items/{itemId}";
            var client = new HttpClient(url, "GET");
            await SendSignedRequestAsync(client);
            var item = CommonHelper.ParseJsonObject<FileObject>(client.ResponseText);
            return item;
        }

        private async Task<(string, string)> CreateShareLink(FileEntryBase file, string type)
        {
            string url = $"{BaseUri}/drive/items/{file.ID}/createLink";
            // The type is "view" or "embed", and scope anonymous makes the link work for anyone
            // who has it.
            string jopost = "{\"type\":\"" + type + "\", \"scope\":\"anonymous\"}";
            HttpClient client = new HttpClient(url, "POST", jopost, "application/json");
            await SendSignedRequestAsync(client);

            var rez = CommonHelper.ParseJsonObject<ShareLinkResult>(client.ResponseText);
            // The result pairs the link URL with the permission id that the link created.
            return (rez.Link.WebUrl, rez.Id);
        }

        private async Task<List<FileEntryBase>> ListFiles(string url)
        {
            var getClient = new HttpClient(url, "GET");
            await SendSignedRequestAsync(getClient);

            var list = CommonHelper.ParseJsonObject<ItemsList>(getClient.ResponseText);
            var lst = list.Value.ToList();

            // Graph returns a next-page link while more items remain, so pages are fetched and
            // added until a page has none.
            while (list.NextLink != null)
            {
                getClient = new HttpClient(list.NextLink, "GET");
                await SendSignedRequestAsync(getClient);
                list = CommonHelper.ParseJsonObject<ItemsList>(getClient.ResponseText);
                lst.AddRange(list.Value);

            }

            // Items flagged IsPhotos are dropped, and each remaining item is converted using the
            // account's ID.
            return lst.Where(i => !i.IsPhotos).Select(i => (i.ToFileEntryBase(Account.ID))).ToList();
        }

    }
}
