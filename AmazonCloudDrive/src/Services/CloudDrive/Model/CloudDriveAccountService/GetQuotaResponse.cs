/*
 * JSON shapes for the quota response, filled by Newtonsoft.Json, which matches each [JsonProperty]
 * property to the JSON key of the same name. GetQuotaResponse holds the totals and nests
 * HouseholdStorageDetails, with per-member MemberUsage entries, and a FeatureEvaluation. Keys
 * missing from the JSON leave numbers at 0, bools false and references null.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive.Model.CloudDriveAccountService
{
    [ExcludeFromCodeCoverage]
    public class GetQuotaResponse
    {
        [JsonProperty]
        public long quota { get; set; }

        [JsonProperty]
        public long available { get; set; }

        [JsonProperty]
        public long personalQuota { get; set; }

        [JsonProperty]
        public HouseholdStorageDetails householdStorageDetails { get; set; }

        /// <summary>
        /// Null, not empty, when the key is absent, so readers must check before iterating.
        /// </summary>
        [JsonProperty]
        public List<string> plans { get; set; }

        /// <summary>
        /// Kept as raw text; nothing here parses it into a date.
        /// </summary>
        [JsonProperty]
        public string? lastCalculated { get; set; }

        [JsonProperty]
        public FeatureEvaluation unlimitedPhotosFeature { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class HouseholdStorageDetails
    {
        [JsonProperty]
        public long totalHouseholdQuota { get; set; }

        [JsonProperty]
        public long householdAvailable { get; set; }

        [JsonProperty]
        public long personalQuotaContribution { get; set; }

        /// <summary>
        /// Marked nullable because the list may be missing from a household payload.
        /// </summary>
        [JsonProperty]
        public List<MemberUsage>? memberUsage { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class MemberUsage
    {
        [JsonProperty]
        public string customerId { get; set; }

        [JsonProperty]
        public long householdUsageBytes { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class FeatureEvaluation
    {
        [JsonProperty]
        public FeatureType featureType { get; set; }

        [JsonProperty]
        public bool enabled { get; set; }

        [JsonProperty]
        public List<FeatureCriterion> criteria { get; set; }
    }
}
