/*
 * Request body pairing a machine identifier with a license key for activation.
 */
namespace DalmeLio.Models.License
{
    public class ActivateLicenseRequest
    {
        public string? MachineId { get; set; }

        public string? Key { get; set; }
    }
}
