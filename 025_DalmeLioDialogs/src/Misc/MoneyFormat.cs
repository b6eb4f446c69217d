// MoneyFormat stands in the namespace its caller (LicenseUpgradeDialogViewModel) imports; that
// namespace is otherwise the main program's, which this part cannot reference.
using System;
using System.Globalization;

namespace DalmeLio.Misc
{
    /// <summary>
    /// Formats a price from the licence server for display in the buyer's currency format.
    /// </summary>
    public static class MoneyFormat
    {
        /// <summary>
        /// A plain number is formatted as currency of <paramref name="region"/> (a culture name such
        /// as "de-DE"); text that is already formatted, or an unknown region, is returned as given.
        /// With <paramref name="dropZeroCents"/> a whole amount is shown without decimals.
        /// </summary>
        public static string Format(string price, string region, bool dropZeroCents)
        {
            if (string.IsNullOrEmpty(price) || string.IsNullOrEmpty(region))
                return price;

            if (!decimal.TryParse(price, NumberStyles.Number, CultureInfo.InvariantCulture, out var amount))
                return price;

            CultureInfo culture;
            try
            {
                culture = CultureInfo.GetCultureInfo(region);
            }
            catch (CultureNotFoundException)
            {
                return price;
            }

            var format = dropZeroCents && amount == Math.Truncate(amount) ? "C0" : "C";
            return amount.ToString(format, culture);
        }
    }
}
