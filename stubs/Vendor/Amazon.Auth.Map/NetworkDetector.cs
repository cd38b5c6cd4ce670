// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): answers from this machine's network interfaces.
using System;
using System.Net.NetworkInformation;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace Amazon.Auth.Map
{
    public class NetworkDetector : INetworkDetector
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);
        private readonly BehaviorSubject<NetworkAvailabilityEventArgs> _changes;

        public NetworkDetector()
        {
            _changes = new BehaviorSubject<NetworkAvailabilityEventArgs>(new NetworkAvailabilityEventArgs(NetworkInterface.GetIsNetworkAvailable()));
        }

        public bool IsAvailable => _changes.Value.IsAvailable;

        public Task<bool> CheckAvailabilityAsync(bool isStartup = false)
        {
            var available = NetworkInterface.GetIsNetworkAvailable();
            if (available != IsAvailable)
            {
                _changes.OnNext(new NetworkAvailabilityEventArgs(available));
            }

            return Task.FromResult(available);
        }

        public async Task<NetworkAvailabilityEventArgs> WaitUntilNetworkIsAvailable(TimeSpan timeout)
        {
            var deadline = DateTimeOffset.UtcNow + timeout;
            while (!await CheckAvailabilityAsync().ConfigureAwait(false) && DateTimeOffset.UtcNow < deadline)
            {
                await Task.Delay(PollInterval).ConfigureAwait(false);
            }

            return _changes.Value;
        }

        public IDisposable Subscribe(IObserver<NetworkAvailabilityEventArgs> observer) => _changes.Subscribe(observer);
    }
}
