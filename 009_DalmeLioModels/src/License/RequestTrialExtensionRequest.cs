/*
 * Asks for a trial extension with a machine id, an email and a marketing opt-in flag, serialized
 * under the camelCase JSON names given.
 */
using System.Reflection;
using Newtonsoft.Json;

namespace DalmeLio.Models.License
{
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class RequestTrialExtensionRequest
    {
        [JsonProperty("machineId")]
        public string MachineId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("marketingOptIn")]
        public bool MarketingOptIn { get; set; }
    }
}
