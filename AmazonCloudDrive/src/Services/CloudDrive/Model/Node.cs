/*
 * Holds a cloud node as read from the service's JSON or from a database row. Parents, Labels and
 * ChildAssetTypeInfo keep their lists behind Lazy wrappers. The JSON and ordinary setters wrap a
 * value that is already built, while setting a Lazy property directly defers building the list
 * until its first read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    /// <summary>
    /// A file, folder or collection as the service describes it. The list members are kept as
    /// Lazy values so that rows loaded from the database parse their JSON columns on first read.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [SQLite.TableMapper(typeof(Database.CloudDrive.NodeRecordMapper))]
    public class Node
    {
        /// <summary>
        /// A new node starts with empty Parents and Labels and default Settings; ChildAssetTypeInfo
        /// is left unset and reads as null.
        /// </summary>
        public Node()
        {
            Parents = new List<string>();
            Labels = new List<string>();
            Settings = new NodeSettings();
        }

        [JsonProperty("id")]
        public string NodeId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("kind")]
        public string Kind { get; set; }

        [JsonProperty("parents")]
        public List<string> Parents
        {
            // With no Lazy set, the getter returns null instead of throwing.
            get => LazyParents?.Value;
            // The setter captures the given list as is, so assigning null yields a Lazy whose
            // value is null.
            set => LazyParents = new Lazy<List<string>>(() => value);
        }

        /// <summary>
        /// Ignored by JSON so that the list is written and read only through Parents.
        /// </summary>
        [JsonIgnore]
        public Lazy<List<string>> LazyParents { get; set; }

        [JsonProperty("labels")]
        public List<string> Labels
        {
            get => LazyLabels?.Value;
            set => LazyLabels = new Lazy<List<string>>(() => value);
        }

        [JsonIgnore]
        public Lazy<List<string>> LazyLabels { get; set; }

        [JsonProperty("childAssetTypeInfo")]
        public List<AssetProperties> ChildAssetTypeInfo
        {
            get => LazyChildAssetTypeInfo?.Value;
            set => LazyChildAssetTypeInfo = new Lazy<List<AssetProperties>>(() => value);
        }

        [JsonIgnore]
        public Lazy<List<AssetProperties>> LazyChildAssetTypeInfo { get; set; }

        [JsonProperty("assetProperties")]
        public AssetProperties AssetProperties { get; set; }

        [JsonProperty("collectionProperties")]
        public CollectionProperties CollectionProperties { get; set; }

        /// <summary>
        /// A date missing from the JSON keeps the default DateTimeOffset value rather than null.
        /// </summary>
        [JsonProperty("createdDate")]
        public DateTimeOffset CreatedDate { get; set; }

        [JsonProperty("modifiedDate")]
        public DateTimeOffset ModifiedDate { get; set; }

        [JsonProperty("isRoot")]
        public bool IsRoot { get; set; }

        [JsonProperty("isShared")]
        public bool IsShared { get; set; }

        [JsonProperty("restricted")]
        public bool Restricted { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("eTagResponse")]
        public string ETagResponse { get; set; }

        /// <summary>
        /// One of the NodeStatus strings.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// One of the NodePurgeReason strings, set once the node is purged.
        /// </summary>
        [JsonProperty("purgeReason")]
        public string PurgeReason { get; set; }

        [JsonProperty("protectedFolder")]
        public bool ProtectedFolder { get; set; }

        /// <summary>
        /// An absent version reads as 0.
        /// </summary>
        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("contentProperties")]
        public ContentProperties ContentProperties { get; set; }

        [JsonProperty("clientProperties")]
        public ClientProperties ClientProperties { get; set; }

        /// <summary>
        /// The default from the constructor remains only when the JSON leaves settings out.
        /// </summary>
        [JsonProperty("settings")]
        public NodeSettings Settings { get; set; }
    }
}
