/*
 * Carries the license key and machine id for a license deactivation call.
 */
using System.Reflection;

namespace DalmeLio.Models.License
{
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class DeactivateLicenseRequest
    {
        public string Key { get; set; }
        public string MachineId { get; set; }
    }
}
