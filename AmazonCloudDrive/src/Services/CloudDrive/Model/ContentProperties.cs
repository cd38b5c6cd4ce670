/*
 * Maps a node's content metadata from JSON: the content date (read through
 * InvalidDateTimeConverter), type, extension, image and video records, MD5, size and version.
 */
using Amazon.CloudDrive.Database.CloudDrive;
using Amazon.CloudDrive.Infrastructure.Json;
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class ContentProperties
    {
        [JsonProperty("contentDate")]
        [JsonConverter(typeof(InvalidDateTimeConverter))]
        public DateTimeOffset? ContentDate { get; set; }

        [JsonProperty("contentType")]
        public string ContentType { get; set; }

        [JsonProperty("extension")]
        public string Extension { get; set; }

        [JsonProperty("image")]
        public NodeImageRecord Image { get; set; }

        [JsonProperty("video")]
        public NodeVideoRecord Video { get; set; }

        [JsonProperty("md5")]
        public string MD5 { get; set; }

        /// <summary>
        /// Size and Version are not nullable, so a missing key leaves 0 rather than null.
        /// </summary>
        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }
    }
}
