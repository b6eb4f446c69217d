/*
 * Trial request whose machine identifier serializes under the JSON name machineId.
 */
using Newtonsoft.Json;

namespace DalmeLio.Models.License
{
    public class StartTrialRequest
    {
        [JsonProperty("machineId")]
        public string? MachineId { get; set; }
    }
}
