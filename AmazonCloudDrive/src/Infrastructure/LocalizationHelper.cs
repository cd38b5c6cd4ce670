/*
 * Holds the table of supported language codes with display names, plus region checks that look a
 * region code up in Localization.CloudDriveSupportedAmazonRegions.
 */
using System.Collections.Generic;
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Infrastructure
{
    public static class LocalizationHelper
    {
        //No Enum, build script can modify entries and add more languages in.
        public static readonly IReadOnlyDictionary<string, string> SupportedLanguageCodes =
            new Dictionary<string, string>()
            {
                ["de"] = "German",
                ["en"] = "English",
                ["en-GB"] = "English (United Kingdom)",
                ["es"] = "Spanish",
                ["fr"] = "French",
                ["it"] = "Italian",
                ["ja"] = "Japanese",
                ["pt"] = "Portuguese",
                ["zh"] = "Chinese",
                ["ne"] = "Nepali"
            };
        /// <summary>
        /// Returns true only if the region is listed, is not deprecated and is flagged as European
        /// Union; an unknown region returns false.
        /// </summary>
        public static bool IsEuropeanUnion(string region)
        {
            return Localization.CloudDriveSupportedAmazonRegions.TryGetValue(region, out var regionInfo)
                && !regionInfo.IsDeprecated
                && regionInfo.IsEuropeanUnion;
        }

        /// <summary>
        /// Follows the same rule as IsEuropeanUnion, using the North America flag.
        /// </summary>
        public static bool IsNorthAmerica(string region)
        {
            return Localization.CloudDriveSupportedAmazonRegions.TryGetValue(region, out var regionInfo)
                && !regionInfo.IsDeprecated
                && regionInfo.IsNorthAmerica;
        }

        /// <summary>
        /// Follows the same rule, using the IsFERegion flag; a deprecated region returns false even
        /// when the flag is set.
        /// </summary>
        public static bool IsFERegion(string region)
        {
            return Localization.CloudDriveSupportedAmazonRegions.TryGetValue(region, out var regionInfo)
                && !regionInfo.IsDeprecated
                && regionInfo.IsFERegion;
        }
    }
}
