/*
 * Builds a menu item whose command is always wrapped in a license check for the given feature, and
 * a null replaces selects the Create overload without it. When the feature is unusable, the item
 * is still created but shows the required tier's badge.
 */
using DalmeLio.Core.Services;
using DalmeLio.Models.License;
using NeatView.Misc;
using NeatView.Views;
using System.Windows.Input;

public static class LicensedMenuItemFactory
{
    public static MenuItem CreateLicensedMenuItem(string key, ICommand command, object param, LicenseFeature feature, ILicensingService licensing, object replaces)
    {
        ICommand wrapped = new LicensedCommand(command, feature, licensing);
        MenuItem item = replaces == null
            ? MenuItemFactory.Create(key, wrapped, param)
            : MenuItemFactory.Create(key, wrapped, param, replaces);
        if (!licensing.CanUse(feature))
            item.RequiredTierBadge = licensing.GetRequiredTier(feature).ToBadgeText();
        return item;
    }
}
