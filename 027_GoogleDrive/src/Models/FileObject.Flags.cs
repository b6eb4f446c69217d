using Newtonsoft.Json;

namespace GoogleDrive.Models
{
	internal sealed partial class FileObject
	{
		[JsonProperty("trashed")]
		public bool Trashed { get; set; }

		/// <summary>
		/// A folder is recognised only by its MIME type; there is no separate flag.
		/// </summary>
		public bool IsDirectory => MimeType == Constants.MimeTypeFolder;
	}
}
