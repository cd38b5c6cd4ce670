/*
 * Carries optional created and updated timestamps from the JSON keys dateCreated and dateUpdated;
 * either stays null when its key is absent.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class ClientProperties
    {
        [JsonProperty("dateCreated")]
        public DateTimeOffset? DateCreated { get; set; }

        [JsonProperty("dateUpdated")]
        public DateTimeOffset? DateUpdated { get; set; }
    }
}
