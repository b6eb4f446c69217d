using DalmeLio.Models.License;

/// <summary>
/// The badge shown next to a licence-gated menu item: the name of the plan the item needs.
/// </summary>
internal static class LicenseTierExtensions
{
    public static string ToBadgeText(this LicenseTier tier)
    {
        return tier.ToString().ToUpperInvariant();
    }
}
