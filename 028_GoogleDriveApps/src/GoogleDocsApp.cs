using System;
using DalmeLio.Models.Misc;
using GoogleDrive.Enums;

namespace GoogleDriveApps
{
	/// <summary>
	/// Google Docs, Sheets or Slides: edits a document in the Google Drive account's own web editor.
	/// The kind is passed by name as well (GoogleAppFileType), so a recent-file entry reopens the
	/// same editor through AppsManager.GetApp.
	/// </summary>
	public class GoogleDocsApp : GoogleDriveBaseApp
	{
		public GoogleDocsApp() : this( GoogleAppFileType.Docs )
		{
		}

		public GoogleDocsApp( string fileType )
			: this( (GoogleAppFileType)Enum.Parse( typeof( GoogleAppFileType ), fileType ) )
		{
		}

		public GoogleDocsApp( GoogleAppFileType fileType )
		{
			FileType = fileType;
		}

		public GoogleAppFileType FileType { get; }

		/// <inheritdoc/>
		public override string DisplayName
		{
			get
			{
				switch( FileType )
				{
					case GoogleAppFileType.Sheets:
						return "Google Sheets";
					case GoogleAppFileType.Slides:
						return "Google Slides";
					default:
						return "Google Docs";
				}
			}
		}

		/// <inheritdoc/>
		/// The extension picks the kind of document CreateFile makes (Api.CreateGoogleDoc imports by it).
		public override string DefaultFilename
		{
			get
			{
				switch( FileType )
				{
					case GoogleAppFileType.Sheets:
						return "Untitled.xlsx";
					case GoogleAppFileType.Slides:
						return "Untitled.pptx";
					default:
						return "Untitled.docx";
				}
			}
		}

		/// <inheritdoc/>
		public override FileOpenAppInfo GetAppInfo()
		{
			var info = base.GetAppInfo();
			info.AdditionalParams = FileType.ToString();
			return info;
		}
	}
}
