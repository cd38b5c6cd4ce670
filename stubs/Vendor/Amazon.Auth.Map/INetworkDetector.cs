// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): tells whether the machine is online and reports changes.
using System;
using System.Threading.Tasks;

namespace Amazon.Auth.Map
{
    public interface INetworkDetector : IObservable<NetworkAvailabilityEventArgs>
    {
        bool IsAvailable { get; }

        Task<bool> CheckAvailabilityAsync(bool isStartup = false);

        Task<NetworkAvailabilityEventArgs> WaitUntilNetworkIsAvailable(TimeSpan timeout);
    }
}
