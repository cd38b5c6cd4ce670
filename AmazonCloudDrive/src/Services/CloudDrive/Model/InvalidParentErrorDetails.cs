/*
 * Maps an error body with code, logref, message and a nested info object. The parent id involved
 * sits at Info.ParentId, and Info stays null when the info key is absent.
 */
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class InvalidParentErrorDetails
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("logref")]
        public string LogRef { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("info")]
        public InvalidParentInfo Info { get; set; }

        [ExcludeFromCodeCoverage]
        public class InvalidParentInfo
        {
            [JsonProperty("parentId")]
            public string ParentId { get; set; }
        }
    }
}
