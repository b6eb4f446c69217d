/*
 * JSON model for account information, reading only the storage quota and the import and export
 * format maps.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GoogleDrive.Models
{
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	internal sealed class AboutInfo
	{
		[JsonProperty("storageQuota")]
		public StorageQuota Quota { get; set; }

		[JsonProperty("importFormats")]
		public Dictionary<string, List<string>> ImportFormats { get; set; }

		[JsonProperty("exportFormats")]
		public Dictionary<string, List<string>> ExportFormats { get; set; }
	}
}
