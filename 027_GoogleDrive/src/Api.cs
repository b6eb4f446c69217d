/*
 * Connects the shared ApiBase layer to Google Drive. It runs an OAuth authorization-code flow that
 * stores the account's tokens and then its import and export formats. On top of that sit file
 * operations, each building a REST request under API_URL and usually sending it through
 * SendSignedRequestAsync, which relies on SignRequest adding the bearer token. Listings pass a
 * Drive query string through ProcessFileReq and ListFiles, which collect every page and map each
 * FileObject to an entry tagged with the account ID. Share and edit links come from "anyone"
 * permissions plus the file's web view link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using GoogleDrive.Models;
using RalroRel;
using Newtonsoft.Json;
using DalmeLio.Core.Misc;
using System.Windows;
using System.Collections.Concurrent;
using DalmeLio.Browser;
using DalmeLio.Transfers;
using RalroRel.HttpServer;
using StorageQuota = DalmeLio.Core.Models.StorageQuota;

namespace GoogleDrive {
    public partial class Api : ApiBase, ITokenRefresh, IOAuthorization {
        public Api(AccountBase acc) : base(acc) { }

        // https://developers.google.com/identity/protocols/oauth2/web-server#obtainingaccesstokens

        private string GetRedirectUri() => HttpServer.Url + TOKEN_ENDPOINT;

        public override TransferSupport MoveSupport => TransferSupport.Rename;
        public override TransferSupport CopySupport => TransferSupport.CopyEverywhere;
        /// <summary>
        /// Native search is on, but Search ignores its directory argument, which matches
        /// SupportSearchWithinFolder being false.
        /// </summary>
        public override bool SupportNativeSearch => true;
        public override bool SupportSearchWithinFolder => false;
        public override bool ShareByLinkSupport => true;
        public override bool SupportsItemIdReference => true;

        /// <summary>
        /// `as` yields null when ServiceAccount is not this module's Account, so every member
        /// reading Account assumes it is.
        /// </summary>
        private Account Account => ServiceAccount as Account;

        /// <summary>
        /// Builds the consent URL synchronously and wraps it in a completed task. The redirect URI
        /// points at the local HTTP server's token endpoint and must match the one
        /// ExchangeAuthToken sends.
        /// </summary>
        public Task<string> GetAuthorizationUrl(string state) {
            var url = AUTH_URL
                + $"redirect_uri={GetRedirectUri().UpperCaseUrlEncode()}"
                + $"&client_id={Config.CLIENT_ID}"
                + $"&scope=%PLACEHOLDER";

            // Each scope is URL-encoded and followed by an encoded space, so the scope list ends
            // with a trailing %20 before the next parameter.
            foreach(string scope in new string[] { SCOPE_DRIVE, SCOPE_METADATA }) url += scope.UpperCaseUrlEncode() + "%20";

            // Force account selection and eventually permissions from the user.
            url += $"&response_type=code&access_type=offline&prompt=select_account%20consent&state={state}";

            return Task.FromResult(url);
        }

        /// <summary>
        /// A cached thumbnail URL is returned at once. For image MIME types only, the item's
        /// metadata is fetched via GetItem and its ThumbnailUrl is stored on the passed entry, so a
        /// later call takes the first branch. Every remaining case then goes to the base
        /// implementation with the possibly updated entry.
        /// </summary>
        protected override async Task<string> GetThumbnailUrl(FileEntryBase file) {
            if(file.ThumbnailUrl != null) return file.ThumbnailUrl;

            if(file.MimeType?.StartsWith("image/") == true) {
                FileEntryBase item = await GetItem(file.ID);
                file.ThumbnailUrl = item.ThumbnailUrl;
            }

            return await base.GetThumbnailUrl(file);
        }

        /// <summary>
        /// param[0] is the authorization code handed to the redirect endpoint. The parsed tokens
        /// replace the account's whole token set.
        /// </summary>
        public async Task ExchangeAuthToken(params string[] param) {
            string body = "code=" + param[0]
                + "&client_id=" + Config.CLIENT_ID
                + "&client_secret=" + Config.CLIENT_SECRET
                + "&redirect_uri=" + GetRedirectUri()
                + "&grant_type=authorization_code";

            HttpClient req = new HttpClient(TOKEN_URL, HttpMethod.POST, body);

            // Sent unsigned because no access token exists yet; the client ID and secret in the
            // body authenticate this request.
            await SendUnsignedRequestAsync(req);

            // "refresh_token", "access_token", "expires_in"
            Account.Tokens = CommonHelper.ParseJsonObject<OAuthTokens>(req.ResponseText);
            // Must come after the tokens are stored, since LoadAbout is a signed request. It also
            // fills ImportFormats, which the Google Doc methods read.
            await LoadAbout();
        }

        /// <summary>
        /// Trades the stored refresh token for a new access token. Only AccessToken is copied over,
        /// so the existing refresh token and other token fields stay as they were.
        /// </summary>
        public async Task RefreshToken() {
            string param = "client_id" + "=" + Config.CLIENT_ID
                + "&client_secret" + "=" + Config.CLIENT_SECRET
                + "&refresh_token" + "=" + Account.Tokens.RefreshToken
                + "&grant_type" + "=" + "refresh_token";

            HttpClient req = new HttpClient(TOKEN_URL, HttpMethod.POST, param);
            await req.GetResponseAsync(true);

            // Any existing refresh token remains valid.
            OAuthTokens tokens = CommonHelper.ParseJsonObject<OAuthTokens>(req.ResponseText);

            (ServiceAccount as Account).Tokens.AccessToken = tokens.AccessToken;
        }

        /// <summary>
        /// Converts by server-side copy with a target MIME type. The file name's extension maps to
        /// a MIME type, ImportFormats (filled by LoadAbout) lists the native formats it can become,
        /// and the first listed one is used.
        /// </summary>
        public async Task ConvertToGoogleDoc(FileEntry file) {
            string url = API_URL + "files/" + file.ID + "/copy";
            string mimeType = MimeTypeMap.GetMimeType(CommonHelper.GetExtension(file.Name));
            // Types without an entry in ImportFormats stop here, before any request is sent.
            if(!Account.ImportFormats.ContainsKey(mimeType)) throw new NotSupportedException("Google Drive doesn't support editing this type of file");

            string newMim = Account.ImportFormats[mimeType].First();
            FileObject info = new FileObject {
                MimeType = newMim
            };

            HttpClient req = new HttpClient(url, HttpMethod.POST, CommonHelper.ToJsonString(info), HttpConstants.ContentTypeJSON);

            await SendSignedRequestAsync(req);
            FileObject driveFile = CommonHelper.ParseJsonObject<FileObject>(req.ResponseText);

            // The converted copy replaces the original, so the previous file gets deleted.
            driveFile.Parents = new string[] { file.ParentFolderId };
            // The original is removed only after the copy succeeded. If Remove throws, both files
            // remain and the caller's entry is not updated.
            await Remove(file);

            // Apply changes to the actual instance.
            var newFile = driveFile.ToFileEntry(Account.ID);
            // Only ID and GoogleDriveMimeType change on the caller's entry; its name and other
            // fields keep their old values.
            file.ID = newFile.ID;
            file.GoogleDriveMimeType = newMim;
        }

        /// <summary>
        /// Directories are rejected before any request. Files are copied server-side into
        /// destinationFolder under the given name, and the response becomes a new entry.
        /// </summary>
        public override async Task<FileEntryBase> Copy(FileEntryBase item, FileEntryBase destinationFolder, string name) {
            if(item.IsDirectory) throw new NotSupportedException("Google drive API doesn't support copying directories");

            string url = API_URL + "files/" + item.ID + "/copy";
            FileObject info = new FileObject {
                Parents = new string[] { destinationFolder.ID },
                Name = name,
            };

            HttpClient req = new HttpClient(url, HttpMethod.POST, CommonHelper.ToJsonString(info), HttpConstants.ContentTypeJSON);

            await SendSignedRequestAsync(req);

            FileObject file = CommonHelper.ParseJsonObject<FileObject>(req.ResponseText);
            return file.ToFileEntry(Account.ID);
        }

        public override async Task<FileEntryBase> CreateDirectory(string name, FileEntryBase parent) {
            // A folder is created as a file with the folder MIME type. The fields list asks for
            // PERSISTENT_PROPERTIES so the response holds what ToFileEntry needs.
            string url = API_URL + "files?fields=" + Config.PERSISTENT_PROPERTIES.UpperCaseUrlEncode(),
                mimeType = "application/vnd.google-apps.folder";

            FileObject info = new FileObject();
            info.Name = name;
            info.MimeType = mimeType;
            info.Parents = new string[] { parent.ID };

            HttpClient req = new HttpClient(url, HttpMethod.POST, CommonHelper.ToJsonString(info), HttpConstants.ContentTypeJSON);

            await SendSignedRequestAsync(req);

            FileObject data = CommonHelper.ParseJsonObject<FileObject>(req.ResponseText);
            return data.ToFileEntry(Account.ID);
        }
        /// <summary>
        /// Creates an empty native document whose type is the first import target for the MIME type
        /// of the name's extension. Like ConvertToGoogleDoc, it needs ImportFormats loaded by
        /// LoadAbout.
        /// </summary>
        public async Task<FileEntryBase> CreateGoogleDoc(string name, FileEntryBase folder) {
            string url = API_URL + "files",
                mimeType = MimeTypeMap.GetMimeType(CommonHelper.GetExtension(name));

            if(!Account.ImportFormats.ContainsKey(mimeType)) throw new NotSupportedException("Google Drive doesn't support editing this type of file");

            FileObject info = new FileObject();
            info.MimeType = Account.ImportFormats[mimeType].First();
            info.Name = name;
            info.Parents = new string[] { folder.ID };

            HttpClient req = new HttpClient(url, HttpMethod.POST, CommonHelper.ToJsonString(info), HttpConstants.ContentTypeJSON);

            await SendSignedRequestAsync(req);

            FileObject part = CommonHelper.ParseJsonObject<FileObject>(req.ResponseText);
            // The parent comes from the folder argument rather than the response, which was
            // requested without a fields list.
            part.Parents = new string[] { folder.ID };
            return part.ToFileEntry(Account.ID);
        }
        /// <summary>
        /// Default mode makes the file readable by anyone unless it is trashed or already has an
        /// anyone-reader permission. Only a newly created permission is returned with its file and
        /// permission IDs, so the caller can undo it via RevokeSharePermission. Other modes just
        /// return the web view link.
        /// </summary>
        public async Task<EditLink> GetEditLink(FileEntryBase file, DocEditOpenMode mode) {
            if(mode == DocEditOpenMode.Default) {
                // Trashed entries are recognised by the Trashed:: prefix in FullName and are never
                // given a new permission.
                if(file.FullName?.StartsWith("Trashed::") ?? false) {
                    string link = await GetWebViewLink(file);
                    return new EditLink(link);
                }

                // If this is already shared use the original link.
                var perms = await GetPermissions(file.ID);
                if(perms.Any(p => p.Type == "anyone" && p.Role == "reader")) {
                    string link = await GetWebViewLink(file);
                    return new EditLink(link);
                }

                string permissionId = await CreatePermission(file, "reader");
                string editLink = await GetWebViewLink(file);

                return new EditLink(editLink, file.ID, permissionId);
            } else {
                string link = await GetWebViewLink(file);
                return new EditLink(link);
            }
        }

        /// <summary>
        /// Lets the holder of an EditLink remove the permission that GetEditLink created.
        /// </summary>
        public Task RevokeSharePermission(string fileId, string permissionId) => RevokePermission(fileId, permissionId);

        /// <summary>
        /// Lists direct, non-trashed children. The folder ID is quoted inside the query, so the
        /// root folder's ID from GetRootDirectoryId works here as well.
        /// </summary>
        public override Task<List<FileEntryBase>> GetFolderContent(FileEntryBase folder) {
            string query = $"'{folder.ID}' in parents and trashed = false";

            return ProcessFileReq(query);
        }

        /// <summary>
        /// Only the storage quota is requested. A missing limit maps to the StorageQuota(true)
        /// constructor; otherwise limit and usage are passed through.
        /// </summary>
        public override async Task<StorageQuota> GetQuota(FileEntryBase folder) {
            HttpClient req = new HttpClient($"{API_URL}about?fields=" + "storageQuota");
            await SendSignedRequestAsync(req);

            var data = CommonHelper.ParseJsonObject<AboutInfo>(req.ResponseText);
            if(data.Quota.Limit == null) return new StorageQuota(true);

            return new StorageQuota(data.Quota.Limit.Value, data.Quota.Usage);
        }

        /// <summary>
        /// Each call posts a new anyone-reader permission without first checking existing ones,
        /// unlike GetEditLink.
        /// </summary>
        public override async Task<string> GetShareLink(FileEntryBase item) {
            await CreatePermission(item, "reader");
            return await GetWebViewLink(item);
        }

        /// <summary>
        /// Maps the explorer's special folder IDs to Drive queries. Shared has its own path, and an
        /// unknown ID returns null rather than an empty list.
        /// </summary>
        public override Task<List<FileEntryBase>> GetSpecialFolderContent(FileEntryBase folder) {
            string param = null;
            if(folder.ID == ExplorerListViewModel.RECENT_ID) {
                // https://developers.google.com/drive/api/v3/search-parameters
                param = "not mimeType = 'application/vnd.google-apps.folder'";
            } else if(folder.ID == ExplorerListViewModel.STARRED_ID) {
                param = "starred = true";
            } else if(folder.ID == ExplorerListViewModel.SHARED_ID) {
                return GetSharedWithMeContent();
            } else if(folder.ID == ExplorerListViewModel.TRASH_ID) {
                param = "trashed=true";
            }

            if(param == null) return null;

            return ProcessFileReq(param);
        }

        /// <summary>
        /// Keeps only shared folders, then drops any whose first parent is itself in the list. For
        /// example, shared folders A and B with B's first parent A yield only A. Folders with no
        /// parents are always kept.
        /// </summary>
        private async Task<List<FileEntryBase>> GetSharedWithMeContent() {
            var all = (await ListFiles("sharedWithMe = true and trashed = false")).Where(f => f.IsDirectory).ToList();

            // Hide items whose parent folder is part of the list itself.
            var allSharedFolders = new HashSet<string>(all.Select(f => f.Id));

            return all.Where(f => f.Parents == null || f.Parents.Length < 1 || !allSharedFolders.Contains(f.Parents[0])).Select(f => f.ToFileEntry(Account.ID)).ToList();
        }
        /// <summary>
        /// Moves and renames in one PUT: removeParents drops the known parent, addParents adds the
        /// destination, and the body carries the new name. The cast throws for entries that are not
        /// FileEntry.
        /// </summary>
        public override async Task Move(FileEntryBase item, FileEntryBase destinationFolder, string name) {
            FileEntry file = (FileEntry)item;

            if(string.IsNullOrEmpty(file.ParentFolderId)) {
                // This is an edge case. If it happens, your metadata for the item is outdated.
                throw new InvalidOperationException("Item does not know its parent folder!");
            }

            string url = $"{API_URL}files/{item.ID}?fields={Config.PERSISTENT_PROPERTIES.UpperCaseUrlEncode()}";
            url = CommonHelper.AddQuery(url, "removeParents=" + file.ParentFolderId);
            url = CommonHelper.AddQuery(url, "addParents=" + destinationFolder.ID);

            FileObject info = new FileObject {
                Name = name,
            };

            var req = new HttpClient(url, HttpMethod.PUT, CommonHelper.ToJsonString(info), HttpConstants.ContentTypeJSON);

            await SendSignedRequestAsync(req);

            // Apply changes to the actual instance.
            file.ParentFolderId = destinationFolder.ID;
        }

        /// <summary>
        /// Sends a DELETE for the item's ID. ConvertToGoogleDoc also uses this to drop the original
        /// after copying.
        /// </summary>
        public override async Task Remove(FileEntryBase item) {
            string url = API_URL + "files/" + item.ID;

            var req = new HttpClient(url, HttpMethod.DELETE);

            await SendSignedRequestAsync(req);
        }

        /// <summary>
        /// Only the name is sent, so parents stay the same, and the passed entry is not updated.
        /// </summary>
        public override async Task Rename(FileEntryBase item, string name) {
            FileObject info = new FileObject {
                Name = name
            };

            string url = API_URL + "files/" + item.ID;

            var req = new HttpClient(url, HttpMethod.PUT, CommonHelper.ToJsonString(info), HttpConstants.ContentTypeJSON);
            await SendSignedRequestAsync(req);
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped; the reverse order would double the
        /// backslash just added before each quote. For example a\b'c becomes a\\b\'c. A null q
        /// interpolates as an empty quoted string.
        /// </summary>
        public override Task<List<FileEntryBase>> Search(FileEntryBase directory, string q) {
            string escaped = q?.Replace(@"\", @"\\").Replace("'", @"\'"); // Important, order does matter

            return ProcessFileReq($"fullText contains '{escaped}'");
        }

        /// <summary>
        /// RefreshToken replaces AccessToken in place, so requests signed after a refresh use the
        /// new token.
        /// </summary>
        public override Task SignRequest(HttpClient client) {
            client.AddRequestHeader("Authorization", "Bearer " + Account.Tokens.AccessToken);
            return Task.CompletedTask;
        }

        protected override async Task<FileEntryBase> GetItem(string id) {
            FileObject part = await GetFileObject(id);
            return part.ToFileEntry(Account.ID);
        }

        /// <summary>
        /// The literal ID root is placed into the parents query by GetFolderContent like any other
        /// folder ID.
        /// </summary>
        protected override string GetRootDirectoryId() => "root";

        /// <summary>
        /// Uses the same PERSISTENT_PROPERTIES field list as listings, so single items and listed
        /// items map the same way.
        /// </summary>
        private async Task<FileObject> GetFileObject(string fileId) {
            string url = API_URL + "files/" + fileId + "?fields=" + Config.PERSISTENT_PROPERTIES.UpperCaseUrlEncode();

            HttpClient req = new HttpClient(url);
            await SendSignedRequestAsync(req);

            return CommonHelper.ParseJsonObject<FileObject>(req.ResponseText);
        }

        /// <summary>
        /// Each call costs one metadata request, because the link is read fresh rather than from
        /// the entry.
        /// </summary>
        private async Task<string> GetWebViewLink(FileEntryBase file) {
            FileObject data = await GetFileObject(file.ID);
            return data.WebViewLink;
        }

        /// <summary>
        /// Only a 403 whose body mentions cannotRemoveOwner is ignorable. Other errors, including
        /// other 403s, still propagate from RemoveFromShared.
        /// </summary>
        static bool IsUnremovablePermissionError(HttpRequestExceptionEx ex) =>

            (ex.Code == 403 && ex.Content?.Contains("cannotRemoveOwner") == true);

        /// <summary>
        /// Asks only for id, type and role. A response with no permissions list yields an empty
        /// list, so callers can filter without null checks.
        /// </summary>
        private async Task<List<UserPermission>> GetPermissions(string id) {
            string fields = Uri.EscapeDataString("permissions(id,type,role)");
            string url = API_URL + "files/" + id + "/permissions?fields=" + fields;

            HttpClient req = new HttpClient(url);
            await SendSignedRequestAsync(req);

            return CommonHelper.ParseJsonObject<PermissionList>(req.ResponseText).Permissions ?? new List<UserPermission>();
        }
        private async Task RevokePermission(string fileId, string permissionId) {
            string url = API_URL + "files/" + fileId + "/permissions/" + permissionId;
            HttpClient req = new HttpClient(url, HttpMethod.DELETE);
            await SendSignedRequestAsync(req);
        }
        /// <summary>
        /// Creates an anyone permission with the given role and returns its ID, which GetEditLink
        /// hands out for later revocation.
        /// </summary>
        private async Task<string> CreatePermission(FileEntryBase entry, string role) {
            UserPermission info = new UserPermission {
                Role = role,
                Type = "anyone"
            };

            string url = API_URL + "files/" + entry.ID + "/permissions";
            HttpClient req = new HttpClient(url, HttpMethod.POST, CommonHelper.ToJsonString(info), HttpConstants.ContentTypeJSON);

            await SendSignedRequestAsync(req);

            var permission = CommonHelper.ParseJsonObject<UserPermission>(req.ResponseText);
            return permission.Id;
        }

        /// <summary>
        /// Drops entries with empty or null names before mapping; ListFiles has already removed
        /// null entries.
        /// </summary>
        private async Task<List<FileEntryBase>> ProcessFileReq(string query) {
            List<FileObject> all = await ListFiles(query);

            return all.Where(f => !string.IsNullOrEmpty(f.Name)).Select(ToEntry).ToList();
        }

        /// <summary>
        /// Follows nextPageToken until it is empty, appending the token to the first URL so every
        /// page uses the same query and fields. nextPageToken is named in the fields list because
        /// the loop depends on it.
        /// </summary>
        private async Task<List<FileObject>> ListFiles(string query) {
            string url = API_URL + "files?q=" + query.UpperCaseUrlEncode()
                + "&fields=nextPageToken,files(" + Config.PERSISTENT_PROPERTIES.UpperCaseUrlEncode() + ")";

            HttpClient req = new HttpClient(url);
            await SendSignedRequestAsync(req);

            var data = CommonHelper.ParseJsonObject<FileListResults>(req.ResponseText);
            var all = data.Files.ToList();

            while(!string.IsNullOrEmpty(data.NextPageToken)) {
                req = new HttpClient(url + "&pageToken=" + data.NextPageToken);
                await SendSignedRequestAsync(req);

                data = CommonHelper.ParseJsonObject<FileListResults>(req.ResponseText);
                // Entries from every page are kept whatever their trashed flag, so any trashed
                // filtering must come from the query.
                all.AddRange(data.Files);
            }

            // Null entries from any page are removed here.
            return all.Where(f => f != null).ToList();
        }

        /// <summary>
        /// Stores both format maps on the account. ConvertToGoogleDoc and CreateGoogleDoc read
        /// ImportFormats, so they depend on this having run after token exchange.
        /// </summary>
        private async Task LoadAbout() {
            HttpClient req = new HttpClient($"{API_URL}about?fields=" + "importFormats,exportFormats");
            await SendSignedRequestAsync(req);

            var data = CommonHelper.ParseJsonObject<AboutInfo>(req.ResponseText);
            Account.ImportFormats = data.ImportFormats;
            Account.ExportFormats = data.ExportFormats;
        }

        private FileEntryBase ToEntry(FileObject file) => file.ToFileEntry(Account.ID);

        public override bool SupportsRemoveFromShared => true;

        /// <summary>
        /// Revokes each user-type permission one at a time; anyone-type permissions remain. Any
        /// error other than the owner case stops the loop, and permissions already revoked stay
        /// revoked.
        /// </summary>
        public override async Task RemoveFromShared(FileEntryBase item) {
            var perms = await GetPermissions(item.ID);

            foreach(var p in perms.Where(p => p.Type == "user")) {
                try {
                    await RevokePermission(item.ID, p.Id);
                } catch(HttpRequestExceptionEx ex) when(IsUnremovablePermissionError(ex)) {
                    // Shared folder owner removing their own access — skip.
                }
            }
        }
    }
}
