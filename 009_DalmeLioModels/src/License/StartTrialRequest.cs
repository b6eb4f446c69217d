/*
 * Carries only the machine id, serialized as machineId, to start a trial.
 */
using System.Reflection;
using Newtonsoft.Json;

namespace DalmeLio.Models.License
{
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class StartTrialRequest
    {
        [JsonProperty("machineId")]
        public string MachineId { get; set; }
    }
}
