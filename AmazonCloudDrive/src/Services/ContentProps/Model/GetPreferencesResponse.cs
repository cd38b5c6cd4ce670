/*
 * Holds account preferences: an auto-add-to-family-archive flag, an avatar node id, the family and
 * personal names, and three recognition switches.
 */
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.ContentProps.Model
{
    [ExcludeFromCodeCoverage]
    public class GetPreferencesResponse
    {
        public GetPreferencesResponse()
        {
        }

        [JsonProperty("autoAddContentToFamilyArchive")]
        public bool AutoAddContentToFamilyArchive { get; set; }

        [JsonProperty("avatarNodeId")]
        public string AvatarNodeId { get; set; }

        [JsonProperty("familyName")]
        public string FamilyName { get; set; }

        /// <summary>
        /// Mapped to the capitalised key "Name", unlike the camel-case keys around it. Newtonsoft
        /// also matches keys case-insensitively when reading.
        /// </summary>
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("recognitionEnabled")]
        public bool RecognitionEnabled { get; set; }

        [JsonProperty("recognitionEnabledFamily")]
        public bool RecognitionEnabledFamily { get; set; }

        [JsonProperty("recognitionEnabledPersonal")]
        public bool RecognitionEnabledPersonal { get; set; }
    }
}
