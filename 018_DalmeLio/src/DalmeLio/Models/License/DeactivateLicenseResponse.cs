/*
 * Deactivation reply with no members, so no response data is kept.
 */
namespace DalmeLio.Models.License
{
    public class DeactivateLicenseResponse
    {
    }
}
