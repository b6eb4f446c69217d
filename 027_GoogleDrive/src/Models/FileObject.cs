/*
 * JSON model of a Drive file with opt-in fields for identity, type, times, thumbnail, parents,
 * sizes and sharing. Times stay raw strings until FileEntry parses them, and ToFileEntry builds
 * the app's entry from this object.
 */
using DalmeLio.Core.Models;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace GoogleDrive.Models
{
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	internal sealed partial class FileObject
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("webViewLink")]
		public string WebViewLink { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("mimeType")]
		public string MimeType { get; set; }

		[JsonProperty("createdTime")]
		public string CreatedTime { get; set; }

		[JsonProperty("modifiedTime")]
		public string ModifiedTime { get; set; }

		[JsonProperty("thumbnailLink")]
		public string ThumbnailLink { get; set; }

		[JsonProperty("parents")]
		public string[] Parents { get; set; }

		[JsonProperty("quotaBytesUsed")]
		public long? QuotaBytesUsed { get; set; }

		[JsonProperty("size")]
		public long? Size { get; set; }

		[JsonProperty("shared")]
		public bool? Shared { get; set; }

		public FileEntryBase ToFileEntry(int accountId)
		{
			// Only the first parent becomes the entry's parent. A null Parents gives a null
			// parent, while an empty array makes First throw.
			return new FileEntry(accountId, this, Parents?.First());
		}
	}
}
