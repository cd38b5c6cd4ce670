/*
 * Signs the customer out when the device's marketplace id appears in the configured list of
 * deprecated marketplaces. Start checks once at once and then again on every timer tick, at an
 * interval read from SettingsRefreshTimeInSeconds; Stop ends the ticking.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using Serilog;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Amazon.CloudDrive.Workers
{
    // This is an worker checks which marketplace the device is on, and then decide should it logout the customer and remove the cache.
    public class LogoutUnsupportedMarketplacesWorker : IWorker
    {
        private readonly TickTockTimer _timer;
        private readonly ILogger _logger;
        private readonly IAppSettings _appSettings;
        private readonly IDomainProvider _domainProvider;
        private readonly ICustomerSignOut _signOut;

        /// <summary>
        /// Holds the timer registration made by Start; Stop disposes it.
        /// </summary>
        private IDisposable _subscription;

        public LogoutUnsupportedMarketplacesWorker([NotNull] TickTockTimer timer,
                                                   [NotNull] ILogger logger,
                                                   [NotNull] IAppSettings appSettings,
                                                   [NotNull] IDomainProvider domainProvider,
                                                   [NotNull] ICustomerSignOut signOut)
        {
            _timer = timer;
            _logger = logger;
            _appSettings = appSettings;
            _domainProvider = domainProvider;
            _signOut = signOut;
        }

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.MarketplaceDeprecation;
        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.MarketplaceDeprecation;
        public Action<Exception> UnhandledException { get; set; }

        [ExcludeFromCodeCoverage]
        public Task<bool> Start()
        {
            LogoutIfMarketplaceIsDeprecated();

            // The interval is supplied as a function, so each tick reads the current setting and
            // picks up changes without a restart.
            _subscription = _timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.SettingsRefreshTimeInSeconds),
                                                       dto =>
                                                       {
                                                           LogoutIfMarketplaceIsDeprecated();
                                                       });

            return Task.FromResult(true);
        }

        [ExcludeFromCodeCoverage]
        public Task<bool> Stop()
        {
            // Clearing the field means a second Stop finds null and does nothing.
            _subscription?.Dispose();
            _subscription = null;

            return Task.FromResult(true);
        }

        /// <summary>
        /// Checks the current marketplace against every deprecated id and signs out when one
        /// matches.
        /// </summary>
        private async Task LogoutIfMarketplaceIsDeprecated()
        {
                var marketPlaceId = _domainProvider.GetMarketplaceId();
                // Without a known marketplace there is nothing to compare, so the customer stays
                // signed in.
                if (string.IsNullOrEmpty(marketPlaceId)) return;

                foreach (var deprecatedMarketPlaceId in _appSettings.DeprecatedMarketplaceIds)
                {
                        // Ids are compared without regard to case, so "abc" matches "ABC".
                        if (!marketPlaceId.Equals(deprecatedMarketPlaceId, StringComparison.OrdinalIgnoreCase)) continue;
                       _logger.Information($"Logging out customer since MarketPlace: {marketPlaceId} (https://wiki.example/index.php/MarketplaceID) is no longer supported");

                        // Since marketplace is deprecate, we shouldn't do any file operations include upload files in manual upload (this was requested by compliant, might change in the future)
                        await _signOut.SignOut(true).ConfigureAwait(false);
                }
        }
    }
}
