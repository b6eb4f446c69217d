/*
 * Has no members, so a reply mapped onto it carries no data.
 */
using System.Reflection;

namespace DalmeLio.Models.License
{
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ValidateLicenseResponse
    {
    }
}
