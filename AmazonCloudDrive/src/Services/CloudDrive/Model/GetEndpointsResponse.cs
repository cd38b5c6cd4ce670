/*
 * Holds an endpoints reply: the base metadata, content, retail, thumbnail, download, upload and
 * photos URLs as plain strings, plus signup country and marketplace, region and a customer-exists
 * flag. The properties have no JsonProperty attributes, so they bind by name.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class GetEndpointsResponse
    {
        public GetEndpointsResponse()
        {
        }

        public string contentUrl { get; set; }
        public string countryAtSignup { get; set; }
        public bool customerExists { get; set; }
        public string marketplaceAtSignup { get; set; }
        public string metadataUrl { get; set; }
        public string photosBFFUrl { get; set; }
        public string region { get; set; }
        public string retailUrl { get; set; }
        public string thumbnailServiceUrl { get; set; }
        public string downloadServiceUrl { get; set; }
        public string uploadServiceUrl { get; set; }
    }
}
