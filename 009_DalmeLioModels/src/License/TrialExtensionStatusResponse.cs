/*
 * Reports whether a trial can still be extended and by how many days, read from the PascalCase
 * JSON names CanExtend and ExtensionDays.
 */
using System.Reflection;
using Newtonsoft.Json;

namespace DalmeLio.Models.License
{
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class TrialExtensionStatusResponse
    {
        [JsonProperty("CanExtend")]
        public bool CanExtend { get; set; }

        [JsonProperty("ExtensionDays")]
        public int ExtensionDays { get; set; }
    }
}
