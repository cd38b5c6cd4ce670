/*
 * Checks service availability once during startup, then keeps rechecking on a timer. InternalRun
 * awaits the first IServiceDetector.CheckAvailability call before registering TimerTick with the
 * TickTockTimer, so IsAvailable already holds a checked value when the first interval is chosen;
 * each tick repeats the same check.
 */
using Amazon.CloudDrive.Diagnostics;
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks
{
    public class ServiceAvailabilityTask : StartupTask
    {
        private readonly IServiceDetector _serviceDetector;
        private readonly IAppSettings _appSettings;
        private readonly TickTockTimer _timer;

        public ServiceAvailabilityTask(
            IServiceDetector serviceDetector,
            IAppSettings appSettings,
            TickTockTimer timer)
        {
            _serviceDetector = serviceDetector ?? throw new ArgumentNullException(nameof(serviceDetector));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _timer = timer ?? throw new ArgumentNullException(nameof(timer));
        }

        private async void TimerTick(DateTimeOffset tick)
        {
            await _serviceDetector.CheckAvailability()
                .ConfigureAwait(false);
        }

        protected override async Task InternalRun(StartupContext args)
        {
            await _serviceDetector.CheckAvailability()
                .ConfigureAwait(false);

            // The interval is given as a function that reads IsAvailable when it is called and
            // picks one of the two settings; with settings of 300 and 30 seconds, an unavailable
            // service gets the 30-second period.
            _timer.TickEvery(() => TimeSpan.FromSeconds(_serviceDetector.IsAvailable
                ? _appSettings.ServiceAvailabilityCheckTimeInSeconds
                : _appSettings.ServiceUnavailabilityCheckTimeInSeconds), TimerTick, null, DateTimeOffset.Now);
        }
    }
}
