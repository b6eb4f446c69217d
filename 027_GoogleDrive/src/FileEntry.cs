/*
 * Turns a Drive file object into the app's storage entry. It sets directory status, local times,
 * size and ID from the object, and for Google Workspace documents it adds an export extension to
 * the name and marks the size unknown.
 */
using DalmeLio.Core;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using GoogleDrive.Utils;
using System;

namespace GoogleDrive
{
	[Serializable]
	public class FileEntry : FileEntryBase
	{
		private FileEntry()
		{ }

		internal FileEntry(int accountId)
			: base(accountId)
		{ }

		internal FileEntry(int accountId, Models.FileObject file, string parentFolderId)
			: base(accountId)
		{
			ParentFolderId = parentFolderId;

			Name = file.Name;
			IsDirectory = file.MimeType == Constants.MimeTypeFolder;
			LastModification = CommonHelper.ParseDate(file.ModifiedTime)?.ToLocalTime();
			CreatedTime = CommonHelper.ParseDate(file.CreatedTime)?.ToLocalTime();
			ID = file.Id;
			GoogleDriveMimeType = file.MimeType;
			ThumbnailUrl = file.ThumbnailLink;
			// Size uses the reported byte size first and falls back to quota bytes used. When both
			// are null, the base default stays.
			if (file.Size != null)
			{
				Size = (long)file.Size;
			}
			else if (file.QuotaBytesUsed != null)
			{
				Size = (long)file.QuotaBytesUsed;
			}
			Type = IsDirectory ? StorageEntryType.Directory : StorageEntryType.File;

			// Google Workspace file?
			if (IsGoogleAppsFile)
			{
				var extension = GoogleAppsMimeTypeHelper.GetExtensionForGoogleAppsFile(GoogleDriveMimeType);
				// The extension is added only when the name doesn't already end with it. A null
				// extension leaves the name unchanged.
				if (extension != null && !Name.EndsWith(extension))
				{
					Name += extension;
				}
				Size = -1; // Size will be unknown for such files
			}
		}

		/// <summary>
		/// Used since Google Drive can have multiple parents, but we only support single parent folder
		/// </summary>
		public string ParentFolderId { get; set; }

		public string GoogleDriveMimeType { get; set; }

		public bool IsGoogleAppsFile
		{
			// Directories never count as Workspace files. For files, GoogleDriveMimeType must be
			// non-null or StartsWith throws.
			get { return !IsDirectory && GoogleDriveMimeType.StartsWith(Constants.MimePrefixApps); }
		}
	}
}
