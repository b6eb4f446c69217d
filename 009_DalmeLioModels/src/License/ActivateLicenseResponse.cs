/*
 * Holds the public key, license key and license content returned for an activation.
 */
using System.Reflection;

namespace DalmeLio.Models.License
{
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ActivateLicenseResponse
    {
        public string PublicKey { get; set; }
        public string LicenseKey { get; set; }
        public string LicenseContent { get; set; }
    }
}
