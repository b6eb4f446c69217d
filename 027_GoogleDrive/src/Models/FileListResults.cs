/*
 * JSON model for one page of a file listing: the files plus a token for the next page.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GoogleDrive.Models
{
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	internal sealed class FileListResults
	{
		[JsonProperty("nextPageToken")]
		public string NextPageToken { get; set; }

		[JsonProperty("files")]
		public IEnumerable<FileObject> Files { get; set; }
	}
}
