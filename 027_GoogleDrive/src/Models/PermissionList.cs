/*
 * JSON model holding the list of user permissions read from the permissions field.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GoogleDrive.Models
{
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class PermissionList
	{
		[JsonProperty("permissions")]
		public List<UserPermission> Permissions { get; set; }
	}
}
