namespace DalmeLio.Models.License
{
    /// <summary>
    /// Plan of the current licence (LicensingService.GetTier) and the plan a feature, app or
    /// provider requires. Values are the names the callers use.
    /// </summary>
    public enum LicenseTier
    {
        Free,
        Trial,
        Core,
        Personal,
        Pro,
        Professional,
        PREMIUM,
        Expert,
        Enterprise
    }
}
