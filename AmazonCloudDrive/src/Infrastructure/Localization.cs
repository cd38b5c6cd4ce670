/*
 * Works out the customer's region and culture afresh on each read, with no caching. CustomerRegion
 * takes a code from the current customer info or the machine and narrows it to the served-region
 * table. CloudDriveRegion, AmazonRegion, IsEuropeanUnion and RegionPivot all derive from that one
 * result.
 */
namespace Amazon.CloudDrive.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using static Amazon.CloudDrive.Pivots;

    /// <summary>
    /// The customer's region and language: the signed-in customer's country of residence, or
    /// before sign-in the machine's region; the language is the --lang override or the machine's.
    /// A region the cloud does not serve counts as US.
    /// </summary>
    public class Localization : ILocalization
    {
        public const string DefaultRegion = "US";

        /// <summary>
        /// The regions the cloud serves, by country code ("UK" is GB).
        /// </summary>
        public static readonly IReadOnlyDictionary<string, RegionInfo> CloudDriveSupportedAmazonRegions =
            new Dictionary<string, RegionInfo>(StringComparer.OrdinalIgnoreCase)
            {
                ["US"] = new RegionInfo { Pivot = Region.US, IsNorthAmerica = true },
                ["CA"] = new RegionInfo { Pivot = Region.CA, IsNorthAmerica = true },
                ["BR"] = new RegionInfo { Pivot = Region.BR, IsNorthAmerica = true },
                ["GB"] = new RegionInfo { Pivot = Region.GB, IsEuropeanUnion = true },
                ["UK"] = new RegionInfo { Pivot = Region.GB, IsEuropeanUnion = true },
                ["DE"] = new RegionInfo { Pivot = Region.DE, IsEuropeanUnion = true },
                ["ES"] = new RegionInfo { Pivot = Region.ES, IsEuropeanUnion = true },
                ["FR"] = new RegionInfo { Pivot = Region.FR, IsEuropeanUnion = true },
                ["IT"] = new RegionInfo { Pivot = Region.IT, IsEuropeanUnion = true },
                ["JP"] = new RegionInfo { Pivot = Region.JP, IsFERegion = true },
                ["AU"] = new RegionInfo { Pivot = Region.AU, IsFERegion = true },
                ["CN"] = new RegionInfo { Pivot = Region.CN, IsFERegion = true, IsDeprecated = true }
            };

        /// <summary>
        /// Invoked on every read, so a change of customer shows up at once; it may yield null,
        /// which counts as having no region.
        /// </summary>
        private readonly Mutable<ICustomerInfo> _customerInfo;

        public Localization(Mutable<ICustomerInfo> customerInfo)
        {
            _customerInfo = customerInfo ?? throw new ArgumentNullException(nameof(customerInfo));
        }

        public string CustomerRegion
        {
            get
            {
                var region = _customerInfo()?.Region;
                if (string.IsNullOrEmpty(region))
                {
                    // With no customer region, the machine's region stands in, e.g. "FR" for a
                    // French locale.
                    region = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
                }

                // The lookup ignores case but the result is upper-cased, so "gb" gives "GB", while
                // "UK" stays "UK" rather than becoming "GB"; an unlisted code such as "MX" and the
                // deprecated "CN" both give "US".
                return CloudDriveSupportedAmazonRegions.TryGetValue(region, out var info) && !info.IsDeprecated ? region.ToUpperInvariant() : DefaultRegion;
            }
        }

        public string CloudDriveRegion => CustomerRegion;

        public string AmazonRegion => CustomerRegion;

        public string AmazonCulture
        {
            get
            {
                // A non-empty override wins; the invariant UI culture has an empty Name, which
                // falls back to "en-US".
                var culture = string.IsNullOrEmpty(App.LanguageOverride) ? CultureInfo.CurrentUICulture.Name : App.LanguageOverride;
                return string.IsNullOrEmpty(culture) ? "en-US" : culture;
            }
        }

        public bool IsEuropeanUnion => LocalizationHelper.IsEuropeanUnion(CustomerRegion);

        /// <summary>
        /// Both "UK" and "GB" map to Region.GB here, since CustomerRegion keeps whichever of the
        /// two codes was given.
        /// </summary>
        public Region RegionPivot => CloudDriveSupportedAmazonRegions.TryGetValue(CustomerRegion, out var info) ? info.Pivot : Region.RestOfWorld;
    }
}
