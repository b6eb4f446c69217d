/*
 * Request naming the license key and the machine to deactivate it on.
 */
namespace DalmeLio.Models.License
{
    public class DeactivateLicenseRequest
    {
        public string? Key { get; set; }

        public string? MachineId { get; set; }
    }
}
