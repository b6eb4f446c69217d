/*
 * Returns the same public key, license key and license content trio as activation, here for a
 * trial.
 */
using System.Reflection;

namespace DalmeLio.Models.License
{
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class StartTrialResponse
    {
        public string PublicKey { get; set; }
        public string LicenseKey { get; set; }
        public string LicenseContent { get; set; }
    }
}
