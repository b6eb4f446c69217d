/*
 * Sends a machine id and a confirmation code; JsonProperty fixes their JSON names as camelCase
 * machineId and code.
 */
using System.Reflection;
using Newtonsoft.Json;

namespace DalmeLio.Models.License
{
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ConfirmTrialExtensionRequest
    {
        [JsonProperty("machineId")]
        public string MachineId { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
