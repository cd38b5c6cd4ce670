/*
 * Wraps another weblab service so each call runs through a retry loop. Before each attempt the
 * loop checks for a network error and returns it at once. A response or exception that the base
 * class backs off on leads to a fixed delay and another attempt. The retry count is read from
 * settings once, at construction, while the delay setting is read again on every back-off.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.Weblab.Model;
using Amazon.Auth.Map;
using JetBrains.Annotations;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.Services.Weblab
{
    /// <summary>
    /// Wraps another IWeblabService, retrying each call with a fixed delay up to _maxRetries times.
    /// </summary>
    public class RetriableWeblabService : RetriableCloudDriveServiceBase, IWeblabService
    {
        private readonly IWeblabService _weblabService;
        private readonly IBackoffStrategy _fixedDelayBackoffStrategy;
        private readonly int _maxRetries;
        private readonly Func<int> _maxBackoffInSeconds;

        public RetriableWeblabService(IWeblabService weblabService, IAppSettings appSettings, ILogger logger, INetworkDetector network, IAppStatus appStatus)
            : base(appSettings, logger, network, appStatus)
        {
            _weblabService = weblabService ?? throw new ArgumentNullException(nameof(weblabService));
            // Read only once, so a later change to WeblabMaxRetries takes effect only in a new
            // instance.
            _maxRetries = appSettings.WeblabMaxRetries;
            _maxBackoffInSeconds = () => appSettings.WeblabMaxBackoffInSeconds;
            // The lambda re-reads WeblabRetryFixedDelayInMilliseconds on each back-off, so a
            // changed delay applies on the next wait.
            _fixedDelayBackoffStrategy = new FixedDelayBackoffStrategy(() => TimeSpan.FromMilliseconds(appSettings.WeblabRetryFixedDelayInMilliseconds));
        }

        public Task<AmazonHttpResponse<GetWeblabAssignmentsResponse>> GetWeblabAssignments(
			[NotNull] IEnumerable<string> weblabs)
        {
            if (weblabs == null) throw new ArgumentNullException(nameof(weblabs));
            // The delegate is invoked again on each attempt, so every retry sends a fresh HTTP
            // request.
            return Retriable(
                () => _weblabService.GetWeblabAssignments(weblabs),
                _fixedDelayBackoffStrategy,
                _maxRetries);
        }

        public Task<AmazonHttpResponse<GetWeblabAssignmentsResponse>> RecordTriggers([NotNull] IEnumerable<Trigger> triggers)
        {
            if (triggers == null) throw new ArgumentNullException(nameof(triggers));
            return Retriable(
                () => _weblabService.RecordTriggers(triggers ),
                _fixedDelayBackoffStrategy,
                _maxRetries);
        }
    
        /// <summary>
        /// Tries the call up to maxRetries times, waiting the strategy's delay after a response or
        /// exception the base class backs off on; after the last try the max-retries response is
        /// returned.
        /// </summary>
        private async Task<T> Retriable<T>(Func<Task<T>> func, IBackoffStrategy backoffStrategy, int maxRetries) where T : IBaseHttpResponse, new()
        {
            // With maxRetries of zero or less the loop body never runs, func is never called, and
            // the max-retries response comes back at once.
            for (var retry = 0; retry < maxRetries; retry++)
            {
                try
                {
                    // A network error ends the loop without retrying and without waiting.
                    var networkError = await GetNetworkErrorIfOneOccurs<T>().ConfigureAwait(false);
                    if (networkError != null)
                    {
                        return networkError;
                    }

                    var response = await func().ConfigureAwait(false);
                    if (!ResponseShouldBeBackedOff(response))
                    {
                        return response;
                    }
                }
                catch (Exception e) when (ExceptionShouldBeBackedOff(e))
                {
                }

                // The wait also follows the last failed attempt. With maxRetries 3 and every
                // attempt backed off, there are three calls and three delays before the
                // max-retries response is returned.
                await Task.Delay(backoffStrategy.GetBackOff(retry)).ConfigureAwait(false);
            }

            return GetMaxRetriesExceededResponse<T>(maxRetries);
        }
}
}
