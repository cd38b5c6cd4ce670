/*
 * Request body that registers a source device with a CloudDriveRequest. It carries device serial,
 * class, platform, friendly name and OS version, the source application name and version, customer
 * id, eTag, and a registration token with its push provider, all as strings.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class SetupSourceRequest : CloudDriveRequest
    {
        public SetupSourceRequest()
        {
        }

        public string deviceSerialNumber { get; set; }
        public string deviceClass { get; set; }
        public string devicePlatform { get; set; }
        public string deviceFriendlyName { get; set; }
        public string osVersion { get; set; }
        public string sourceApplicationName { get; set; }
        public string sourceVersion { get; set; }
        public string customerId { get; set; }
        public string eTag { get; set; }
        public string registrationToken { get; set; }
        public string pushProvider { get; set; }
    }
}
