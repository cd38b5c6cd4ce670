/*
 * Folder node metadata for JSON serialisation; its only addition is a kind fixed to FOLDER.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    [ExcludeFromCodeCoverage]
    public class CloudDriveFolderMetadata : CloudDriveMetadata
    {
        [JsonProperty("kind")]
        public override string Kind
        {
            get { return "FOLDER"; }
        }
    }
}
