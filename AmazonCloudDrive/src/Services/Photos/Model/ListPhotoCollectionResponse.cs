/*
 * Deserialization shapes for a paged list of photo collections, each carrying metadata and its
 * PhotoNode entries. Nullable dates and counts stay null when the JSON omits them, so callers can
 * tell a missing value from zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.Photos.Model
{
    [ExcludeFromCodeCoverage]
    public class ListPhotoCollectionResponse
    {
        [JsonProperty("collections")]
        public List<PhotoCollectionResponse> Collections { get; set; }

        [JsonProperty("nextToken")]
        public string NextToken { get; set; }

        [JsonProperty("totalCount")]
        public long? TotalCount { get; set; }
    }

    /// <summary>
    /// The dates are DateTimeOffset?, so an absent startDate, endDate or creationDate reads as null
    /// rather than DateTimeOffset.MinValue.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PhotoCollectionResponse
    {
        [JsonProperty("collectionType")]
        public string CollectionType { get; set; }

        [JsonProperty("coverPhoto")]
        public string CoverPhoto { get; set; }

        [JsonProperty("creationDate")]
        public DateTimeOffset? CreationDate { get; set; }

        [JsonProperty("endDate")]
        public DateTimeOffset? EndDate { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("nodes")]
        public List<PhotoNode> Nodes { get; set; }

        [JsonProperty("ownerId")]
        public string OwnerId { get; set; }

        [JsonProperty("startDate")]
        public DateTimeOffset? StartDate { get; set; }

        [JsonProperty("totalCount")]
        public long? TotalCount { get; set; }

        [JsonProperty("year")]
        public long? Year { get; set; }
    }

    /// <summary>
    /// Unlike the collection fields, Size, Year and the flags are not nullable: a missing field
    /// leaves 0 or false, which can't be told apart from a real 0 or false.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PhotoNode
    {
        [JsonProperty("id")]
        public string NodeId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("md5")]
        public string Md5 { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        /// <summary>
        /// The flags are read from coverPhoto, video and image. IsImage and IsVideo are separate
        /// fields, and nothing here keeps them mutually exclusive.
        /// </summary>
        [JsonProperty("coverPhoto")]
        public bool IsCoverPhoto { get; set; }

        [JsonProperty("year")]
        public long Year { get; set; }

        [JsonProperty("dateTaken")]
        public DateTimeOffset? DateTaken { get; set; }

        [JsonProperty("video")]
        public bool IsVideo { get; set; }

        [JsonProperty("image")]
        public bool IsImage { get; set; }

        [JsonProperty("contentProperties")]
        public ContentProperties ContentProperties { get; set; }
    }
}
