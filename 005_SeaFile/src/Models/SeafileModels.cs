/*
 * Holds the JSON shapes the Seafile client exchanges with the server: the sign-in token, library
 * and folder listings, answers to create and delete, copy and move bodies, share links and the
 * quota. Newtonsoft maps each property by its JsonProperty name. Repo and Dirent turn server
 * records into FileEntry objects whose ID joins the library ID and the path inside the library
 * with "|".
 */
using System;
using System.Collections.Generic;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using Newtonsoft.Json;

namespace SeaFile.Models
{
    /// <summary>Answer of the sign-in: the API token.</summary>
    public class AuthResponse
    {
        [JsonProperty("token")]
        public string Token { get; set; }
    }

    /// <summary>A library (repository) of the account.</summary>
    public class Repo
    {
        [JsonProperty("repo_id")]
        public string RepoId { get; set; }

        [JsonProperty("repo_name")]
        public string RepoName { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("last_modified")]
        public string LastModified { get; set; }

        /// <summary>A library is shown as a folder whose ID is "repoId|/".</summary>
        public FileEntryBase ToFileEntryBase(int accountId)
        {
            // FullName puts the library under the root, so a RepoName of "Docs" gives "/Docs".
            // LastModified goes through CommonHelper.ParseDate, and the date stays null when that
            // gives null.
            return new FileEntry(accountId)
            {
                ID = RepoId + "|/",
                Name = RepoName,
                FullName = "/" + RepoName,
                Size = Size,
                IsDirectory = true,
                Type = StorageEntryType.Repository,
                LastModification = CommonHelper.ParseDate(LastModified)?.ToLocalTime()
            };
        }
    }

    public class ReposResponse
    {
        /// <summary>
        /// Starts as an empty list, so a reply without a "repos" field still reads as no libraries.
        /// </summary>
        [JsonProperty("repos")]
        public List<Repo> Repos { get; set; } = new List<Repo>();
    }

    /// <summary>A file or folder of a library folder listing; mtime is seconds since 1970 (UTC).</summary>
    public class Dirent
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("mtime")]
        public long Mtime { get; set; }

        [JsonProperty("parent_dir")]
        public string ParentDir { get; set; }

        public FileEntryBase ToFileEntryBase(string repoId, int accountId)
        {
            // Any type other than "dir" is taken as a file.
            var isDirectory = Type == "dir";
            // An empty or missing parent_dir counts as the library root. The ID is then the repo
            // ID, "|" and the combined path.
            var path = CommonHelper.PathCombine(string.IsNullOrEmpty(ParentDir) ? "/" : ParentDir, Name);
            // Mtime is converted from Unix seconds to local time; a value of 0 or less gives no
            // date.
            return new FileEntry(accountId)
            {
                ID = repoId + "|" + path,
                Name = Name,
                Size = Size,
                IsDirectory = isDirectory,
                Type = isDirectory ? StorageEntryType.Directory : StorageEntryType.File,
                LastModification = Mtime > 0 ? DateTimeOffset.FromUnixTimeSeconds(Mtime).LocalDateTime : (DateTime?)null
            };
        }
    }

    /// <summary>
    /// One folder listing of a library; DirentList is null when the reply has no dirent_list.
    /// </summary>
    public class SeafileDirectory
    {
        [JsonProperty("dirent_list")]
        public List<Dirent> DirentList { get; set; }
    }

    /// <summary>
    /// Answer to creating a library: the new library's ID.
    /// </summary>
    public class CreateRepoResponse
    {
        [JsonProperty("repo_id")]
        public string RepoId { get; set; }
    }

    /// <summary>
    /// Answer to a delete: the commit ID the server returns.
    /// </summary>
    public class DeleteResponse
    {
        [JsonProperty("commit_id")]
        public string CommitId { get; set; }
    }

    /// <summary>Body of a batch copy: the items (by name) of one source folder into a destination folder.</summary>
    public class CopyRequest
    {
        [JsonProperty("src_repo_id")]
        public string SrcRepoId { get; set; }

        [JsonProperty("src_parent_dir")]
        public string SrcParentDir { get; set; }

        /// <summary>
        /// Plain item names relative to SrcParentDir, so one request covers items of a single
        /// source folder only.
        /// </summary>
        [JsonProperty("src_dirents")]
        public List<string> SrcDirents { get; set; }

        [JsonProperty("dst_repo_id")]
        public string DstRepoId { get; set; }

        [JsonProperty("dst_parent_dir")]
        public string DstParentDir { get; set; }
    }

    /// <summary>Body of a batch move; the same fields as a copy.</summary>
    public class MoveRequest : CopyRequest
    {
    }

    /// <summary>
    /// Rights a share link grants: preview and download.
    /// </summary>
    public class SharePermissions
    {
        [JsonProperty("can_preview")]
        public bool CanPreview { get; set; }

        [JsonProperty("can_download")]
        public bool CanDownload { get; set; }
    }

    /// <summary>
    /// Body asking for a share link to a path in a library; Type and Permissions are sent as given.
    /// </summary>
    public class CreateShareLinkRequest
    {
        [JsonProperty("repo_id")]
        public string RepoId { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("permissions")]
        public SharePermissions Permissions { get; set; }
    }

    /// <summary>
    /// Answer holding the created share link.
    /// </summary>
    public class ShareLinkResponse
    {
        [JsonProperty("link")]
        public string Link { get; set; }
    }

    /// <summary>The account's quota in bytes; Total is absent or negative when unlimited.</summary>
    public class AccountInfo
    {
        /// <summary>
        /// Nullable, so a missing field reads as null rather than 0.
        /// </summary>
        [JsonProperty("total")]
        public long? Total { get; set; }

        [JsonProperty("usage")]
        public long? Usage { get; set; }
    }
}
