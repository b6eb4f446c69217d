using DalmeLio.Core.Localization;

namespace DalmeLio.Dialogs.ViewModels.License
{
    /// <summary>
    /// Wording of the buy buttons while no live price offer is known.
    /// </summary>
    public static class BuyPlanResolver
    {
        /// <summary>The price part of a buy button: the full upgrade price, named without an amount.</summary>
        public static string PriceUpgradeSuffix => Loc.Get("pricing_full_upgrade_price");
    }
}
