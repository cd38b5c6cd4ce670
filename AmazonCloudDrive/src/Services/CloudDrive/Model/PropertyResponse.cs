/*
 * Holds one property entry as three strings: location, key and value.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class PropertyResponse
    {
        public PropertyResponse()
        {
        }

        public string location { get; set; }
        public string value { get; set; }
        public string key { get; set; }
    }
}
