/*
 * Holds plain data classes that Newtonsoft.Json fills from camel-case keys given by the
 * JsonProperty attributes. AssetProperties carries an asset type, and CollectionProperties carries
 * an array of Cover entries.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class AssetProperties
    {
        [JsonProperty("assetType")]
        public string AssetType { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class CollectionProperties
    {
        [JsonProperty("covers")]
        public Cover[] Covers { get; set; }
    }

    /// <summary>
    /// Each cover refers to its item by Id and owner. IsDefault marks the cover flagged as the
    /// default.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Cover
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("isDefault")]
        public bool IsDefault { get; set; }
        [JsonProperty("ownerId")]
        public string OwnerId { get; set; }
    }
}
