/*
 * Validation request pairing a machine identifier with a license key.
 */
namespace DalmeLio.Models.License
{
    public class ValidateLicenseRequest
    {
        public string? MachineId { get; set; }

        public string? Key { get; set; }
    }
}
