/*
 * OAuth token set serialized opt-in under snake_case JSON names, so only the three marked
 * properties are written; each is also tagged with SensitiveData.
 */
using Newtonsoft.Json;
using DalmeLio.Core.Security;

namespace DalmeLio.Core.Models
{
    [System.Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class OAuthTokens
    {
        public OAuthTokens()
        {
        }

        [JsonProperty("access_token")]
        [SensitiveData]
        public string AccessToken { get; set; }

        [JsonProperty("access_token_secret")]
        [SensitiveData]
        public string AccessTokenSecret { get; set; }

        [JsonProperty("refresh_token")]
        [SensitiveData]
        public string RefreshToken { get; set; }
    }
}
