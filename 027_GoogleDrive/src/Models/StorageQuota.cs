/*
 * JSON quota model. Limit is nullable so a missing limit stays null, while Usage defaults to zero.
 */
using System;
using Newtonsoft.Json;

namespace GoogleDrive.Models
{
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	internal sealed class StorageQuota
	{
		[JsonProperty("limit")]
		public long? Limit { get; set; }

		[JsonProperty("usage")]
		public long Usage { get; set; }
	}
}
