/*
 * JSON model for a user that maps only the id field.
 */
using Newtonsoft.Json;
using System;

namespace GoogleDrive.Models
{
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	internal sealed class UserInfo
	{
		[JsonProperty(PropertyName = "id")]
		public string Id { get; set; }
	}
}
