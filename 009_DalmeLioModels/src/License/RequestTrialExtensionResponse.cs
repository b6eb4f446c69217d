/*
 * Carries an email and an expiry counted in whole minutes, read from the PascalCase JSON names
 * Email and ExpiresInMinutes.
 */
using System.Reflection;
using Newtonsoft.Json;

namespace DalmeLio.Models.License
{
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class RequestTrialExtensionResponse
    {
        [JsonProperty("Email")]
        public string Email { get; set; }

        [JsonProperty("ExpiresInMinutes")]
        public int ExpiresInMinutes { get; set; }
    }
}
