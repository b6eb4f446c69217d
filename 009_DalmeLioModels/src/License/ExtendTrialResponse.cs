/*
 * Holds the public key, license key and license content for an extended trial, under PascalCase
 * JSON names that match the property names.
 */
using System.Reflection;
using Newtonsoft.Json;

namespace DalmeLio.Models.License
{
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ExtendTrialResponse
    {
        [JsonProperty("PublicKey")]
        public string PublicKey { get; set; }

        [JsonProperty("LicenseKey")]
        public string LicenseKey { get; set; }

        [JsonProperty("LicenseContent")]
        public string LicenseContent { get; set; }
    }
}
