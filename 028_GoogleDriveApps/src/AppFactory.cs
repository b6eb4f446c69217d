using DalmeLio.Apps;
using DalmeLio.Core.Models;
using GoogleDrive;
using GoogleDrive.Enums;

namespace GoogleDriveApps
{
	/// <summary>
	/// Offers Google Docs, Sheets or Slides for documents of those kinds: the account's own online
	/// documents, and office files Google Drive imports (GoogleDriveBaseApp converts them on open).
	/// </summary>
	public class AppFactory : AppFactoryBase
	{
		public AppFactory()
		{
		}

		/// <summary>
		/// The editor runs in the Chromium browser, like the other web apps.
		/// </summary>
		public override bool IsForWin10OrLater => true;

		public override bool CanOpen( FileEntryBase file, OpenType openType )
		{
			return GetFileType( file ) != null;
		}

		/// <summary>
		/// The app is made for the kind of the file, so its name and new-file type match it.
		/// </summary>
		public override AppBase CreateInstanceIfCanOpen( FileEntryBase file, OpenType openType )
		{
			var fileType = GetFileType( file );
			return fileType == null ? null : CreateInstance( fileType.Value );
		}

		private static GoogleAppFileType? GetFileType( FileEntryBase file )
		{
			if( file == null || file.IsDirectory )
				return null;

			// Online documents are told by their Google Drive type, since their name carries the
			// export extension; other online kinds (drawings, forms) have no editor here.
			if( file is FileEntry entry && entry.IsGoogleAppsFile )
			{
				switch( entry.GoogleDriveMimeType )
				{
					case "application/vnd.google-apps.document":
						return GoogleAppFileType.Docs;
					case "application/vnd.google-apps.spreadsheet":
						return GoogleAppFileType.Sheets;
					case "application/vnd.google-apps.presentation":
						return GoogleAppFileType.Slides;
					default:
						return null;
				}
			}

			switch( file.Extension?.ToLowerInvariant() )
			{
				case ".doc":
				case ".docx":
				case ".odt":
				case ".rtf":
					return GoogleAppFileType.Docs;
				case ".xls":
				case ".xlsx":
				case ".ods":
				case ".csv":
					return GoogleAppFileType.Sheets;
				case ".ppt":
				case ".pptx":
				case ".odp":
					return GoogleAppFileType.Slides;
				default:
					return null;
			}
		}
	}
}
