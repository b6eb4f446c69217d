/*
 * Implements a cloud storage backend over a JSON REST API. Each remote operation first gets a
 * session id from GetSessionAsync, then builds an HttpClient request that carries the id either in
 * the URL path or in a JSON body. It sends the request through the base class's signed-send helper
 * and parses the response text with JObject. Directories and files use different endpoints and
 * field names, chosen by IsDirectory, and copy and move share one helper that differs only in its
 * move flag. The session id is cached in a single field, so the login request is repeated only
 * while no non-empty id has been stored.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalroRel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using OpenDrive.Models;
using RalroRel.Http;

namespace OpenDrive
{
    /// <summary>
    /// Exposes copy and move support for both files and folders, and reports no thumbnail or native
    /// search support.
    /// </summary>
    public class Api : ApiBase, IPasswordAuthorization
    {
        /// <summary>
        /// Set by GetSessionAsync and returned unchanged on later calls once it is non-empty.
        /// </summary>
        private string _session;

        public Api(AccountBase acc) : base(acc)
        {
        }

        /// <summary>
        /// The 'as' cast yields null when ServiceAccount is another type, and then every member
        /// that reads _account fails with a NullReferenceException.
        /// </summary>
        private Account _account => ServiceAccount as Account;

        public override TransferSupport CopySupport => TransferSupport.File | TransferSupport.Folder;
        public override TransferSupport MoveSupport => TransferSupport.File | TransferSupport.Folder;
        public override bool ThumbnailsSupport => false;
        public override bool SupportNativeSearch => false;

        /// <summary>
        /// The API addresses the top-level folder by id "0", so listing the root sends "0" as
        /// folder.ID in the request path.
        /// </summary>
        protected override string GetRootDirectoryId() => "0";

        public async Task TestConnection()
        {
            // A login response without SessionID leaves the session null, which is reported here
            // as an invalid-token error.
            if(string.IsNullOrEmpty(await GetSessionAsync()))
                throw new Exception(Resources.ConnectionTestInvalidTokenError);
        }

        /// <inheritdoc />
        public override async Task<List<FileEntryBase>> GetFolderContent(FileEntryBase folder)
        {
            var sessionId = await GetSessionAsync();
            // Request paths follow the API's base URL (Constants.ApiUrl, a setting).
            // The session id and folder id go in the path rather than a body, so this request is
            // sent as URL-encoded.
            var cmd = string.Concat(Constants.ApiUrl, "/folder/itemslist.json/", sessionId, "/", folder.ID);
            HttpClient httpclient = new HttpClient(cmd, HttpClient.MEDIA_URLENCODED);
            await SendSignedRequestAsync(httpclient);

            var response = JObject.Parse(httpclient.ResponseText);

            var result = new List<FileEntryBase>();
            // A missing "Folders" or "Files" key gives null through ?., so an empty response
            // yields an empty list. Folders are always placed before files in the result.
            var folders = response["Folders"]?.ToObject<List<OpenDriveFolder>>();
            if(folders != null) result.AddRange(folders.Select(ToFileEntryBase));
            var files = response["Files"]?.ToObject<List<OpenDriveFile>>();
            if(files != null) result.AddRange(files.Select(ToFileEntryBase));
            
            return result;
        }

        /// <inheritdoc />
        public override async Task<FileEntryBase> CreateDirectory(string name, FileEntryBase parent)
        {
            var sessionId = await GetSessionAsync();
            var body = new JObject
            {
                new JProperty("session_id", sessionId),
                new JProperty("folder_name", name),
                new JProperty("folder_sub_parent", parent.ID),
                new JProperty("folder_is_public", 0),
            }.ToString();

            var httpclient = new HttpClient(Constants.ApiUrl + "/folder/createfolder.json", HttpClient.MEDIA_JSON, body, HttpClient.METHOD_POST);
            await SendSignedRequestAsync(httpclient);

            var result = JObject.Parse(httpclient.ResponseText);

            // If FolderID is absent, the returned entry has a null ID. The name falls back to the
            // requested name when the response omits FolderName.
            return new FileEntry(_account.ID)
            {
                ID = result["FolderID"]?.ToString(),
                Name = result["FolderName"]?.ToString() ?? name,
                IsDirectory = true,
                Type = StorageEntryType.Folder
            };
        }

        /// <inheritdoc />
        public override async Task Remove(FileEntryBase item)
        {
            var session_id = await GetSessionAsync();
            // Folders are deleted by a JSON POST. Files are instead sent to trash by a PUT that
            // carries the session and file id in the path.
            if(item.IsDirectory)
            {
                var body = new JObject { { "session_id", session_id }, { "folder_id", item.ID } }.ToString();
                var httpclient = new HttpClient(Constants.ApiUrl + "/folder/delete.json", HttpClient.MEDIA_JSON, body, HttpClient.METHOD_POST);
                await SendSignedRequestAsync(httpclient);
            }
            else
            {
                var httpclient = new HttpClient(Constants.ApiUrl + $"/file/trash/{session_id}/{item.ID}", HttpClient.METHOD_PUT);
                await SendSignedRequestAsync(httpclient);
            }
        }

        /// <inheritdoc />
        public override async Task Rename(FileEntryBase item, string name)
        {
            var session_id = await GetSessionAsync();
            string action;
            JObject body;
            if(item.IsDirectory)
            {
                action = "/folder/rename.json";
                body = new JObject
                {
                    new JProperty("session_id", session_id),
                    new JProperty("folder_id", item.ID),
                    new JProperty("folder_name", name)
                };
            }
            else
            {
                action = "/file/rename.json";
                body = new JObject
                {
                    new JProperty("session_id", session_id),
                    new JProperty("file_id", item.ID),
                    new JProperty("new_file_name", name)
                };
            }
            var httpclient = new HttpClient(Constants.ApiUrl + action, HttpClient.MEDIA_JSON, body.ToString(), HttpClient.METHOD_POST);
            await SendSignedRequestAsync(httpclient);

            // The local name changes only after the request completes without throwing, so a
            // failed rename leaves the item unchanged.
            item.Name = name;
        }

        /// <inheritdoc />
        public override async Task<FileEntryBase> Copy(FileEntryBase item, FileEntryBase destinationFolder, string name = null)
        {
            var sessionId = await GetSessionAsync();
            // When no name is given, the copy keeps the source name, and that name is also sent to
            // the server.
            name = name ?? item.Name;
            var data = await MoveOrCopy(sessionId, item, destinationFolder, name, false);

            // The first key present wins. A response holding only FileId yields its value, and one
            // holding both FolderID and NewFileId yields FolderID. If none is present, id is null.
            string id = (data["FolderID"] 
                ?? data["NewFileId"] 
                ?? data["FileId"])
                ?.ToString();

            // Size is copied from the source item, not read from the response.
            return new FileEntry(_account.ID)
            {
                ID = id,
                Name = name,
                IsDirectory = item.IsDirectory,
                Type = item.IsDirectory ? StorageEntryType.Folder : StorageEntryType.File,
                Size = item.Size,
            };
        }

        /// <inheritdoc />
        public override async Task Move(FileEntryBase item, FileEntryBase destinationFolder, string name = null)
        {
            var sessionId = await GetSessionAsync();
            // The server always receives a name, the current one when none is given. That way a
            // plain move keeps the item's name.
            await MoveOrCopy(sessionId, item, destinationFolder, name ?? item.Name, true);

            // The local item is renamed only when a new name was actually passed.
            if(name != null)
                item.Name = name;
        }

        /// <inheritdoc />
        public override async Task<StorageQuota> GetQuota(FileEntryBase folder)
        {
            var sessionId = await GetSessionAsync();
            var httpclient = new HttpClient(Constants.ApiUrl + $"/users/storage.json/{sessionId}", HttpClient.MEDIA_URLENCODED);
            await SendSignedRequestAsync(httpclient);
            var result = JObject.Parse(httpclient.ResponseText);
            
            // Total storage is reported in megabytes and scaled to bytes, while used storage is
            // already in bytes. For example, 5 MB becomes 5 × 1024 × 1024 = 5242880 bytes.
            var space = CommonHelper.ParseLong(result["TotalStorageSizeMBytes"]?.ToString()) * 1024 * 1024;
            var used = CommonHelper.ParseLong(result["StorageSizeBytes"]?.ToString());

            return new StorageQuota(space, used);
        }

        /// <summary>
        /// Logs in with the account's username and password only when no session is cached. Every
        /// other API call depends on this method for its session id.
        /// </summary>
        public async Task<string> GetSessionAsync()
        {
            if(!string.IsNullOrEmpty(_session))
                return _session;

            var body = new JObject
            {
                new JProperty("username", _account.Username),
                new JProperty("passwd", _account.Password)
            }.ToString();

            var httpclient = new HttpClient(Constants.ApiUrl + "/session/login.json", HttpClient.MEDIA_JSON, body, HttpClient.METHOD_POST);
            // Sent unsigned because no session exists yet at this point.
            await SendUnsignedRequestAsync(httpclient);

            var result = JObject.Parse(httpclient.ResponseText);

            // Assigns and returns in one step. A missing SessionID stores null, so the next call
            // tries to log in again.
            return _session = result["SessionID"]?.ToString();
        }

        #region helper methods
        /// <summary>
        /// Method-group targets for Select in GetFolderContent, which tag each mapped entry with
        /// the account id.
        /// </summary>
        private FileEntryBase ToFileEntryBase(OpenDriveFolder item) => item.ToFileEntryBase(_account.ID);
        private FileEntryBase ToFileEntryBase(OpenDriveFile item) => item.ToFileEntryBase(_account.ID);

        /// <summary>
        /// Builds one move_copy request for either kind of item. The boolean is sent as the string
        /// "true" or "false", and files are never overwritten at the destination. The parsed
        /// response is returned so Copy can read the new id; Move ignores it.
        /// </summary>
        private async Task<JObject> MoveOrCopy(string sessionId, FileEntryBase item, FileEntryBase destinationFolder, string name, bool move)
        {
            string action;
            JObject body;
            if(item.IsDirectory)
            {
                action = "/folder/move_copy.json";
                body = new JObject
                {
                    new JProperty("session_id", sessionId),
                    new JProperty("folder_id", item.ID),
                    new JProperty("dst_folder_id", destinationFolder.ID),
                    new JProperty("move", move ? "true" : "false"),
                    new JProperty("new_folder_name", name)
                };
            }
            else
            {
                action = "/file/move_copy.json";
                body = new JObject
                {
                    new JProperty("session_id", sessionId),
                    new JProperty("src_file_id", item.ID),
                    new JProperty("dst_folder_id", destinationFolder.ID),
                    new JProperty("move", move ? "true" : "false"),
                    new JProperty("overwrite_if_exists", "false"),
                    new JProperty("new_file_name", name)
                };
            }
            var httpclient = new HttpClient(Constants.ApiUrl + action, HttpClient.MEDIA_JSON, body.ToString(), HttpClient.METHOD_POST);
            await SendSignedRequestAsync(httpclient);

            return JObject.Parse(httpclient.ResponseText);
        }

        #endregion
    }
}
