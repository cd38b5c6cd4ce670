/*
 * File node metadata serialised with Newtonsoft JSON: its kind is fixed to FILE, and it carries an
 * MD5 hash, a conflict resolution value and an optional size.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    [ExcludeFromCodeCoverage]
    public class CloudDriveFileMetadata : CloudDriveMetadata
    {
        [JsonProperty("kind")]
        public override string Kind
        {
            get { return "FILE"; }
        }
        [JsonProperty("md5")]
        public string Md5 { get; set; }

        [JsonProperty("conflictResolution")]
        public string ConflictResolution { get; set; }

        /// <summary>
        /// Nullable, so the size can be left unset.
        /// </summary>
        [JsonProperty("size")]
        public long? Size { get; set; }
    }
}
