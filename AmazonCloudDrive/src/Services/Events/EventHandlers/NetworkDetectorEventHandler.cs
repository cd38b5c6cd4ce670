/*
 * Starts a network availability check each time a ForceNetworkCheckEvent is published; the
 * returned task is not awaited, so OnNext returns at once.
 */
using Amazon.Auth.Map;
using Amazon.CloudDrive.Services.Events.Models;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class NetworkDetectorEventHandler : CloudDriveEventHandler<ForceNetworkCheckEvent>
    {
        private readonly INetworkDetector _network;

        public NetworkDetectorEventHandler(INetworkDetector network)
        {
            _network = network;
        }

        public override void OnNext(ForceNetworkCheckEvent value)
        {
            _network.CheckAvailabilityAsync(false);
        }
    }
}
