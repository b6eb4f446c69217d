/*
 * Connects an account to a cloud storage REST API and carries out its file operations.
 * ExchangeAuthToken runs the OAuth authorization-code flow and stores the tokens on the account.
 * SignRequest then adds the stored access token as a bearer header to every signed request, and
 * RefreshToken replaces the tokens when asked. File operations build their URL from the item's
 * kind (folders or files path) and its ID, send the request, and turn the parsed JSON into
 * FileEntryBase objects tagged with the account ID. Folder listing and search both go through
 * Iterate, which gathers every page by offset.
 */
using Box.Models;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using RalroRel;
using RalroRel.HttpServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Box
{
    public class Api : ApiBase, ITokenRefresh, IOAuthorization
    {
        public Api(AccountBase acc) : base(acc)
        {
        }

        /// <summary>
        /// Appends the callback endpoint to the local HTTP server's URL, so the authorization code
        /// is sent back to this process; it is used only when building the authorization URL.
        /// </summary>
        private string GetCallbackUrl() => HttpServer.Url + Constants.OAuthCodeCallbackEndpoint;

        public override TransferSupport MoveSupport => TransferSupport.Files | TransferSupport.SameLevelFolders;

        public override TransferSupport CopySupport => TransferSupport.Files | TransferSupport.SameLevelFolders;

        /// <summary>
        /// Casts the shared account to this service's Account type; if the cast fails the result is
        /// null, and any member access on it throws.
        /// </summary>
        private Account BoxAcc => ServiceAccount as Account;

        public override bool ShareByLinkSupport => true;

        /// <summary>
        /// The state value is appended as given, without URL encoding, so it comes back unchanged
        /// on the callback only if it needs no escaping.
        /// </summary>
        public Task<string> GetAuthorizationUrl(string state)
        {
            return Task.FromResult(Constants.AuthorizationEndpointUrl +
                   $"?client_id={Constants.AppKey}&redirect_uri={GetCallbackUrl()}&response_type=code&state=" + state);
        }

        /// <summary>
        /// param[0] must be the authorization code; tokens are stored before GetLoggedUser because
        /// that request is signed with the new access token.
        /// </summary>
        public async Task ExchangeAuthToken(params string[] param)
        {
            BoxAcc.Tokens = await GetTokens(param[0]);
            var user = await GetLoggedUser();
            BoxAcc.MaxUploadSize = user.max_upload_size;
        }

        /// <summary>
        /// Sends the stored refresh token and replaces the whole Tokens object with the parsed
        /// response, so a new refresh token from the reply takes over from the old one.
        /// </summary>
        public async Task RefreshToken()
        {
            var body = $"grant_type=refresh_token&refresh_token={BoxAcc.Tokens.RefreshToken}" +
            $"&client_id={Constants.AppKey}&client_secret={Constants.AppSecret}";

            var req = new HttpClient(
                Constants.TokenEndpointUrl,
                HttpClient.MethodPost,
                body,
                Constants.XWwwFormUrlEncoded);

            await req.GetResponseAsync(true);

            BoxAcc.Tokens = CommonHelper.ParseJsonObject<OAuthTokens>(req.ResponseText);
        }

        /// <summary>
        /// Sent unsigned because no access token exists yet at this point in the flow.
        /// </summary>
        private async Task<OAuthTokens> GetTokens(string code)
        {
            var body = $"grant_type=authorization_code&code={code}"
            + $"&client_id={Constants.AppKey}&client_secret={Constants.AppSecret}";

            var req = new HttpClient(
                Constants.TokenEndpointUrl,
                HttpClient.MethodPost,
                body,
                Constants.XWwwFormUrlEncoded);

            await SendUnsignedRequestAsync(req);

            return CommonHelper.ParseJsonObject<OAuthTokens>(req.ResponseText);
        }

        public override async Task<FileEntryBase> Copy(FileEntryBase item, FileEntryBase destinationFolder, string name)
        {
            // For example, a file with ID 42 gives the data API base, the files path, "/42" and
            // then the copy path.
            var endpoint = Constants.BaseDataApiUrl + (item.IsDirectory ? Constants.FoldersEndpoint : Constants.FilesEndpoint)
                + "/" + item.ID + Constants.CopyEndpoint;

            // A null name keeps the item's current name; the destination is given only by its
            // folder ID.
            var body = $"{{\"name\":\"{name ?? item.Name}\",\"parent\":{{\"id\":\"{destinationFolder.ID}\"}}}}";

            var req = new HttpClient(endpoint, HttpClient.MethodPost, body, "application/json");
            await SendSignedRequestAsync(req);

            return CommonHelper.ParseJsonObject<FileObject>(req.ResponseText).ToFileEntry(BoxAcc.ID);
        }

        public override async Task<FileEntryBase> CreateDirectory(string name, FileEntryBase parent)
        {
            var endpoint = Constants.BaseDataApiUrl + Constants.FoldersEndpoint;

            // The parent is referenced by ID, so the new folder is created directly inside it.
            var body = new FolderObject { name = name, parent = new ParentObject { id = parent.ID } };

            var req = new HttpClient(endpoint, HttpClient.MethodPost, body.ToJsonString(), "application/json");
            await SendSignedRequestAsync(req);

            return req.ResponseText.ParseJsonObject<FolderObject>().ToFileEntry(BoxAcc.ID);
        }

        public override Task<List<FileEntryBase>> GetFolderContent(FileEntryBase folder)
        {
            // The fields parameter names which item properties each listing entry should return.
            var param = $"params={{\"fields\": \"{Constants.ItemFields}\"}}";
            var endpoint = Constants.BaseDataApiUrl + Constants.FoldersEndpoint + "/" + folder.ID + "/items?" + param;

            return Iterate(endpoint);
        }

        public override async Task<StorageQuota> GetQuota(FileEntryBase folder)
        {
            // The folder argument is not used; quota comes from the current user's total space and
            // used space.
            var me = await GetCurrentUser();
            return new StorageQuota(me.space_amount, me.space_used);
        }

        protected override string GetRootDirectoryId() => Constants.RootFolderId;

        public override async Task<string> GetShareLink(FileEntryBase item)
        {
            var r = new JObject();
            // Setting shared link access to "open" makes the link usable without signing in; the
            // URL is read back from the updated item.
            r.Add("shared_link", new JObject(new JProperty("access", "open")));

            var endpoint = Constants.BaseDataApiUrl + (item.IsDirectory ? Constants.FoldersEndpoint : Constants.FilesEndpoint)
               + "/" + item.ID;
            var req = new HttpClient(endpoint, "PUT", r.ToString(), Constants.XContentTypeHeader);
            await SendSignedRequestAsync(req);

            return req.ResponseText.ParseJsonObject<BoxObject>().shared_link.url;
        }

        protected override Task<string> GetThumbnailUrl(FileEntryBase file)
        {
            // Only items whose MIME type starts with "image" get a thumbnail URL; all others get
            // null.
            if (!file.MimeType.StartsWith("image"))
                return Task.FromResult<string>(null);

            return Task.FromResult(Constants.BaseDataApiUrl + Constants.FilesEndpoint + "/" + file.ID + "/thumbnail.png");
        }

        private async Task<BoxUser> GetLoggedUser()
        {
            // Called after the token exchange so the account learns the user's maximum upload
            // size.
            var req = new HttpClient(Constants.BaseDataApiUrl + Constants.UserMeEndpoint,
                HttpClient.MethodGet);

            await SendSignedRequestAsync(req);
            var res = CommonHelper.ParseJsonObject<BoxUser>(req.ResponseText);

            return res;
        }

        private async Task<BoxUser> GetCurrentUser()
        {
            var req = new HttpClient(Constants.BaseDataApiUrl + Constants.UserMeEndpoint,
                HttpClient.MethodGet);

            await SendSignedRequestAsync(req);
            var res = CommonHelper.ParseJsonObject<BoxUser>(req.ResponseText);

            return res;
        }

        private async Task<List<FileEntryBase>> Iterate(string endpoint)
        {
            // Gathers the first page and every later page into one list, converting each entry
            // with the account ID.
            var result = new List<FileEntryBase>();
            var req = new HttpClient(endpoint, HttpClient.MethodGet);

            await SendSignedRequestAsync(req);
            var content = CommonHelper.ParseJsonObject<ItemCollection>(req.ResponseText);
            var total = content.total_count;
            // The first page's entry count becomes the offset for the next request.
            var offset = content.entries.Count;
            var firstPage = content.entries.Select(PathsBox).ToList();
            result.AddRange(firstPage);

            // Keep requesting pages until the running offset reaches the reported total. Example:
            // a total of 250 with a first page of 100 entries fetches again at offset 100 and then
            // at offset 200. If a page comes back empty, the loop stops even if the offset is
            // still below the total.
            while (offset < total)
            {
                // The offset is joined with "&", so the endpoint must already hold a query string,
                // as both the listing and search endpoints do.
                req = new HttpClient(endpoint +
                string.Format("&offset={0}", offset),
                    HttpClient.MethodGet);

                await SendSignedRequestAsync(req);
                content = CommonHelper.ParseJsonObject<ItemCollection>(req.ResponseText);
                if (content.entries.Count == 0)
                    break;
                offset += content.entries.Count;
                var page = content.entries.Select(PathsBoxPage).ToList();
                result.AddRange(page);
            }

            return result;
        }

        /// <summary>
        /// Done as copy then delete. The item takes the copy's ID only after both succeed; if
        /// Remove throws, the copy stays and the item keeps its old ID.
        /// </summary>
        public override async Task Move(FileEntryBase item, FileEntryBase destinationFolder, string name)
        {
            var r = await this.Copy(item, destinationFolder, name);
            await this.Remove(item);
            item.ID = r.ID;
        }

        public override async Task Remove(FileEntryBase item)
        {
            var endpoint = Constants.BaseDataApiUrl + (item.IsDirectory ? Constants.FoldersEndpoint : Constants.FilesEndpoint)
                + "/" + item.ID;

            // recursive=true lets a folder be deleted together with its contents, not only when it
            // is empty.
            if (item.IsDirectory)
                endpoint += "?recursive=true";

            var req = new HttpClient(endpoint, HttpClient.MethodDelete);
            await SendSignedRequestAsync(req);
        }

        public override async Task Rename(FileEntryBase item, string name)
        {
            var endpoint = Constants.BaseDataApiUrl + (item.IsDirectory ? Constants.FoldersEndpoint : Constants.FilesEndpoint)
                + "/" + item.ID;
            // Only the name is sent, so the item stays in its current parent folder.
            var body = $"{{\"name\":\"{name}\"}}";

            var req = new HttpClient(endpoint, "PUT", body, Constants.XContentTypeHeader);
            await SendSignedRequestAsync(req);
        }

        public override Task<List<FileEntryBase>> Search(FileEntryBase directory, string q)
        {
            // The query text is URL-encoded and added straight after the search parameter.
            var endpoint = string.Concat(Constants.BaseDataApiUrl, Constants.SearchEndpoint
                     , Constants.SearchQueryParameter, Uri.EscapeDataString(q))
                ;
            return Iterate(endpoint);
        }

        public override Task SignRequest(HttpClient client)
        {
            // Uses whatever access token is stored now; no refresh happens here, so tokens must
            // already be set by ExchangeAuthToken or RefreshToken.
            client.AddRequestHeader("Authorization", "Bearer " + BoxAcc.Tokens.AccessToken);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Converts an entry from the first page to a FileEntryBase tagged with the account ID, in
        /// the same way as PathsBoxPage.
        /// </summary>
        private FileEntryBase PathsBox(BoxObject x) => x.ToFileEntry(BoxAcc.ID);

        private FileEntryBase PathsBoxPage(BoxObject x) => x.ToFileEntry(BoxAcc.ID);
    }
}
