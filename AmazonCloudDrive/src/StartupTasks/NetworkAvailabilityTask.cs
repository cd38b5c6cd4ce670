/*
 * Checks network availability once at startup and then keeps checking it on a timer, on every
 * startup. The interval depends on the last result: one setting applies while the network is
 * available and another while it is not.
 */
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Diagnostics;
using System;
using System.Threading.Tasks;
using Amazon.Auth.Map;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Frequency = RunFrequency.Always)]
    public class NetworkAvailabilityTask : StartupTask
    {
        private readonly INetworkDetector _networkDetector;
        private readonly IAppSettings _appSettings;
        private readonly TickTockTimer _timer;

        public NetworkAvailabilityTask(INetworkDetector networkDetector, IAppSettings appSettings, TickTockTimer timer)
        {
            Check.NotNull(networkDetector, nameof(networkDetector));
            Check.NotNull(appSettings, nameof(appSettings));
            Check.NotNull(timer, nameof(timer));

            _networkDetector = networkDetector;
            _appSettings = appSettings;
            _timer = timer;
        }

        private async void TimerTick(DateTimeOffset tick)
        {
            await _networkDetector.CheckAvailabilityAsync(true).ConfigureAwait(false);
        }

        protected override async Task InternalRun(StartupContext args)
        {
            await _networkDetector.CheckAvailabilityAsync(true).ConfigureAwait(false);
            // The interval function reads IsAvailable when it is called. With the network down,
            // for example, it returns DisconnectedNetworkAvailabilityCheckTimeInSeconds as a
            // TimeSpan of that many seconds. lastRefreshed is set to now because the first check
            // has just run.
            _timer.TickEvery(() =>
            {
                return TimeSpan.FromSeconds(_networkDetector.IsAvailable ? _appSettings.NetworkAvailabilityCheckTimeInSeconds : _appSettings.DisconnectedNetworkAvailabilityCheckTimeInSeconds);
            }, TimerTick, lastRefreshed: DateTimeOffset.Now);
        }
    }
}
