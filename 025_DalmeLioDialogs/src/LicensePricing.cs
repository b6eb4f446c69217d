/*
 * Builds the text and prices for a license upgrade offer, and opens the purchase page.
 * GetPriceDisplayAsync first reduces the caller's license to a tier string through
 * GetLicenseStatusAsync. It then either takes the fixed test offer or requests one over HTTP, with
 * the email, target tier, current tier and optional key in the URL, and maps the parsed PriceOffer
 * onto a PriceDisplay. Any exception, or an offer without a lifetime price, yields an empty
 * PriceDisplay, which callers detect through HasOffer().
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Models.License;

/// <summary>
/// Fetches the current price offer for a license upgrade and formats it for
/// display, and opens the purchase page.
/// </summary>
static class LicensePricing
{
	/// <summary>
	/// Used in test mode instead of a request; it has no discounts and PromoActive is false, so
	/// only the plain, undiscounted texts are produced.
	/// </summary>
	static readonly PriceOffer TestOffer = new PriceOffer
	{
		Available = true,
		Tier = StringResolver.Lookup(-121466087),
		PerpetualPrice = StringResolver.Lookup(-121466167),
		MonthlyPrice = StringResolver.Lookup(-121466158),
	};

	public static async Task<PriceDisplay> GetPriceDisplayAsync(string email, LicenseTier? tier, ILicensingService licensing)
	{
		try
		{
			// A null tier becomes the enum's default value before this comparison.
			string targetTier = tier.GetValueOrDefault() == LicenseTier.Pro
				? StringResolver.Lookup(-121466077)
				: StringResolver.Lookup(-121466087);

			LicenseStatus status = await GetLicenseStatusAsync(licensing);

			// A null or empty email is replaced by a looked-up value; a real address is
			// percent-escaped so its reserved characters stay inside the parameter.
			string emailParam = string.IsNullOrEmpty(email)
				? StringResolver.Lookup(-121466059)
				: Uri.EscapeDataString(email);

			PriceOffer? offer;
			if (Global.IsTestMode)
			{
				offer = TestOffer;
			}
			else
			{
				// Parameters go in a fixed order: email, target tier, current tier, then the key,
				// which GetLicenseStatusAsync only sets for trial licenses.
				string url = ServiceEndpoints.BaseUrl + StringResolver.Lookup(-121466053) + emailParam
					+ StringResolver.Lookup(-121465896) + targetTier
					+ StringResolver.Lookup(-121465873) + status.Tier;
				if (!string.IsNullOrEmpty(status.Key))
				{
					url = url + StringResolver.Lookup(-121465857) + Uri.EscapeDataString(status.Key);
				}

				var client = new RalroRel.HttpClient(url, StringResolver.Lookup(-121465981));
				await client.GetResponseAsync(true);
				offer = CommonHelper.ParseJsonObject<PriceOffer>(client.ResponseText);
			}

			// A null, unavailable or lifetime-priceless offer gives an empty PriceDisplay, whose
			// HasOffer() returns false.
			if (offer == null || !offer.Available || string.IsNullOrEmpty(offer.PerpetualPrice))
				return new PriceDisplay();

			string tierName = targetTier == StringResolver.Lookup(-121466077)
				? StringResolver.Lookup(-121462864)
				: StringResolver.Lookup(-121462854);

			// The headline has two forms: one when the current status equals the non-Pro tier
			// string and the target is Pro, and a branded form otherwise.
			string headline = status.Tier == StringResolver.Lookup(-121466087) && targetTier == StringResolver.Lookup(-121466077)
				? Loc.Get(StringResolver.Lookup(-121465963), tierName)
				: Loc.Get(StringResolver.Lookup(-121465408), ServiceEndpoints.BrandName, tierName);

			var display = new PriceDisplay();
			display.CurrencyRegion = offer.CurrencyRegion;
			display.Countdown = offer.Countdown;
			display.EndsAt = offer.EndsAt;
			// A discounted price replaces the regular one, which is kept as the original only
			// while a promotion is active; e.g. PerpetualPrice "49", PerpetualDiscounted "39" and
			// PromoActive true give price "39", original "49" and the three-argument text.
			display.PerpetualPrice = offer.PerpetualDiscounted ?? offer.PerpetualPrice;
			display.PerpetualOriginalPrice = offer.PromoActive && offer.PerpetualDiscounted != null ? offer.PerpetualPrice : null;
			display.PerpetualText = display.PerpetualOriginalPrice != null
				? Loc.Get(StringResolver.Lookup(-121466273), headline, display.PerpetualPrice, display.PerpetualOriginalPrice)
				: Loc.Get(StringResolver.Lookup(-121465933), headline, display.PerpetualPrice);

			// Without a monthly price, the monthly fields stay null, and so does SubText.
			if (!string.IsNullOrEmpty(offer.MonthlyPrice))
			{
				display.MonthlyPrice = offer.MonthlyDiscounted ?? offer.MonthlyPrice;
				display.MonthlyOriginalPrice = offer.PromoActive && offer.MonthlyDiscounted != null ? offer.MonthlyPrice : null;
				display.MonthlyText = display.MonthlyOriginalPrice != null
					? Loc.Get(StringResolver.Lookup(-121466336), display.MonthlyPrice, display.MonthlyOriginalPrice)
					: Loc.Get(StringResolver.Lookup(-121466364), display.MonthlyPrice);
			}

			return display;
		}
		catch
		{
			// Network, parse or lookup failures all end here, as an empty display.
			return new PriceDisplay();
		}
	}

	public static void OpenPurchasePage(string email)
	{
		string url = ServiceEndpoints.BaseUrl + StringResolver.Lookup(-121463242);
		if (!string.IsNullOrEmpty(email))
		{
			url = url + StringResolver.Lookup(-121466139) + Uri.EscapeDataString(email);
		}
		// UseShellExecute lets the system's default handler open the URL.
		Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
	}

	/// <summary>
	/// No service, a free license and any exception all map to the same tier string, and a null
	/// info maps to its own; trials report expired or active and carry their key.
	/// </summary>
	static async Task<LicenseStatus> GetLicenseStatusAsync(ILicensingService licensing)
	{
		try
		{
			if (licensing == null || licensing.IsFree())
				return new LicenseStatus { Tier = StringResolver.Lookup(-121466040) };

			LicenseInfo info = await licensing.GetInfo();
			if (info == null)
				return new LicenseStatus { Tier = StringResolver.Lookup(-121466019) };

			if (info.IsTrial)
			{
				return new LicenseStatus
				{
					Tier = info.IsExpired ? StringResolver.Lookup(-121466006) : StringResolver.Lookup(-121466010),
					Key = info.Key,
				};
			}

			// Upper-casing makes the match case-insensitive; a null Tier matches neither string
			// and falls through to the second result.
			string? tier = info.Tier?.ToUpperInvariant();
			return new LicenseStatus
			{
				Tier = tier == StringResolver.Lookup(-121466106) || tier == StringResolver.Lookup(-121466104)
					? StringResolver.Lookup(-121466077)
					: StringResolver.Lookup(-121466087),
			};
		}
		catch
		{
			return new LicenseStatus { Tier = StringResolver.Lookup(-121466040) };
		}
	}

	sealed class LicenseStatus
	{
		public string? Tier { get; set; }
		public string? Key { get; set; }
	}

	public sealed class PriceDisplay
	{
		public string? PerpetualText { get; set; }
		public string? MonthlyText { get; set; }
		public string? PerpetualPrice { get; set; }
		public string? PerpetualOriginalPrice { get; set; }
		public string? MonthlyPrice { get; set; }
		public string? MonthlyOriginalPrice { get; set; }

		/// <summary>Region (culture name) the prices are quoted for, when the offer names one.</summary>
		public string? CurrencyRegion { get; set; }

		/// <summary>Text of the time left in a limited offer, when the offer has one.</summary>
		public string? Countdown { get; set; }

		/// <summary>End of a limited offer, when the offer has one.</summary>
		public DateTimeOffset? EndsAt { get; set; }

		/// <summary>The lifetime price to pay now.</summary>
		public string? PriceLocal => PerpetualPrice;

		/// <summary>The lifetime price without the promotion.</summary>
		public string? RegularListPriceLocal => PerpetualOriginalPrice ?? PerpetualPrice;

		/// <summary>
		/// Text, SubText and the methods below expose the perpetual and monthly values under other
		/// names.
		/// </summary>
		public string? Text => PerpetualText;

		public string? SubText => MonthlyText;

		/// <summary>An empty PriceDisplay (no offer, or the fetch failed) has no lifetime price.</summary>
		public bool HasOffer() => !string.IsNullOrEmpty(PerpetualPrice);

		public bool IsOfferAvailable() => HasOffer();

		public string? GetOfferText() => PerpetualText;
	}

	/// <summary>
	/// Offer as parsed from the response JSON; non-null Discounted values replace the regular
	/// prices in the display.
	/// </summary>
	class PriceOffer
	{
		public bool Available { get; set; }
		public string? Tier { get; set; }
		public string? CurrentTier { get; set; }
		public string? PerpetualPrice { get; set; }
		public string? PerpetualDiscounted { get; set; }
		public string? MonthlyPrice { get; set; }
		public string? MonthlyDiscounted { get; set; }
		public bool PromoActive { get; set; }
		public string? CurrencyRegion { get; set; }
		public string? Countdown { get; set; }
		public DateTimeOffset? EndsAt { get; set; }
	}
}
