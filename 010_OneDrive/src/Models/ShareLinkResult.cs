using System.Collections.Generic;
using Newtonsoft.Json;

namespace OneDrive.Models
{
    /// <summary>
    /// A sharing permission of an item: the answer of createLink and an entry of the permissions list.
    /// </summary>
    public class ShareLinkResult
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("roles")]
        public List<string> Roles { get; set; }

        [JsonProperty("link")]
        public SharingLink Link { get; set; }

        /// <summary>The user or group the permission was granted to; null for a link anyone can use.</summary>
        [JsonProperty("grantedTo")]
        public object GrantedTo { get; set; }
    }

    public class SharingLink
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("scope")]
        public string Scope { get; set; }

        [JsonProperty("webUrl")]
        public string WebUrl { get; set; }
    }

    public class PermissionList
    {
        [JsonProperty("value")]
        public List<ShareLinkResult> Value { get; set; }
    }
}
