/*
 * Activation reply carrying public key, license key and license content strings.
 */
namespace DalmeLio.Models.License
{
    public class ActivateLicenseResponse
    {
        public string? PublicKey { get; set; }

        public string? LicenseKey { get; set; }

        public string? LicenseContent { get; set; }
    }
}
