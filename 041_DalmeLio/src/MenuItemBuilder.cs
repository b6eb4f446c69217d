using System.Windows.Input;
using NeatView.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Models.License;

public static class MenuItemBuilder
{
    /// <summary>
    ///     Creates a menu item for the given command and attaches a tier badge when the feature requires a higher tier than
    ///     the current license.
    /// </summary>
    public static MenuItem CreateLicensedMenuItem(string header, ICommand command, object icon, LicenseFeature feature, ILicensingService licensingService, object parameter)
    {
        // The command is always wrapped, so execution stays gated even when the badge is absent.
        var gatedCommand = new LicenseGatedCommand(command, feature, licensingService);

        var menuItem = parameter == null
            ? MenuItemFactory.Create(header, gatedCommand, icon)
            : MenuItemFactory.Create(header, gatedCommand, icon, parameter);

        // A badge naming the required tier is shown only when the current licence lacks the
        // feature.
        if (!licensingService.CanUse(feature))
        {
            menuItem.RequiredTierBadge = licensingService.GetRequiredTier(feature).ToBadgeText();
        }

        return menuItem;
    }
}
