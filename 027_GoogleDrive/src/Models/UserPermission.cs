/*
 * JSON model for one permission entry, keeping its id, role and type as raw strings.
 */
using Newtonsoft.Json;
using System;

namespace GoogleDrive.Models
{
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class UserPermission
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("role")]
		public string Role { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }
	}
}
