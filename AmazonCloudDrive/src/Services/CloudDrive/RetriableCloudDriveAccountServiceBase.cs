/*
 * Defines an out-of-storage exception and an abstract retry policy for cloud drive account calls,
 * plugged into RetriableService<IBaseHttpResponse>. The policy decides which failures are backed
 * off and retried. Thrown HTTP response exceptions are judged by the same status-code rules as
 * returned responses, and any other exception falls back to the generic rule. It also builds the
 * synthetic responses, both with status code 700, that stand in when the network stays down or
 * retries run out. It turns a failed response into an exception for callers that need one.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public class OutOfStorageException : Exception
    {
        public OutOfStorageException() { }
        /// <summary>
        /// A null message is rejected with ArgumentNullException, so the parameterless constructor
        /// is the only way to create one without a message.
        /// </summary>
        public OutOfStorageException(string message)
            : base(message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
        }
    }

    public abstract class RetriableCloudDriveAccountServiceBase : RetriableService<IBaseHttpResponse>
    {
        private readonly INetworkDetector _network;
        private readonly IAppSettings _appSettings;

        /// <summary>
        /// Retry count, back-off factor and maximum back-off are passed as lambdas over
        /// appSettings, so the base reads the setting values at the moment it invokes them rather
        /// than values captured here.
        /// </summary>
        protected RetriableCloudDriveAccountServiceBase(IAppSettings appSettings, Serilog.ILogger logger, INetworkDetector network, IAppStatus appStatus)
            : base(logger, appStatus, appSettings, () => appSettings.CloudDriveServiceRetries,
                () => appSettings.CloudDriveServiceBackOffFactor, () => appSettings.CloudDriveServiceMaxBackOffInSeconds)
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _network = network ?? throw new ArgumentNullException(nameof(network));
        }

        public override Boolean ExceptionShouldBeBackedOff(Exception e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // An AmazonHttpResponseException is passed on as the response itself, so a thrown HTTP
            // failure is retried under exactly the same status-code rules as a returned one.
            if (e is AmazonHttpResponseException ex)
            {
                return ResponseShouldBeBackedOff(ex);
            }

            return base.ExceptionShouldBeBackedOff(e);
        }

        [ExcludeFromCodeCoverage]
        public override T GetMaxRetriesExceededResponse<T>(Int32 retries)
        {
            // The retry count is echoed into ErrorDetails, e.g. "Retried 5 times and failed each
            // time." for retries = 5.
            return new T()
            {
                StatusCode = (HttpStatusCode) 700,
                Error = "Max Retries Exceeded",
                ErrorType = "MAX_RETRIES_EXCEEDED",
                ErrorDetails = $"Retried {retries} times and failed each time."
            };
        }

        [CanBeNull]
        public override async Task<T> GetNetworkErrorIfOneOccurs<T>()
        {
            // Waits up to the configured timeout, e.g. 30 seconds for a setting of 30. If the
            // network becomes available, default is returned, meaning no error; otherwise a
            // NETWORK_TIMEOUT response is built.
            var network = await _network
                .WaitUntilNetworkIsAvailable(TimeSpan.FromSeconds(_appSettings.CloudDriveNetworkTimeoutInSeconds));
            if (!network.IsAvailable)
            {
                return new T()
                {
                    StatusCode = (HttpStatusCode) 700,
                    Error = "Network Not Available",
                    ErrorType = "NETWORK_TIMEOUT",
                    ErrorDetails = $"Network was not available when check at {DateTimeOffset.Now}."
                };
            }

            return default;
        }

        public override Boolean ResponseShouldBeBackedOff<T>(T response)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            // Successful responses are never backed off, whatever their status code.
            if (response.IsSuccessStatusCode)
            {
                return false;
            }

            // Worked cases: 429 and 708 retry through the explicit cases, 503 falls to the default
            // branch and retries because 500 <= 503 <= 599, and 404 returns false.
            switch (response.StatusCode)
            {
                case HttpStatusCode.TooManyRequests:
                case ErrorCode.InvalidServiceResponse:
                case ErrorCode.NetworkError:
                case (HttpStatusCode) LocalTimeoutStatusCode:
                    return true;
                default:
                    return response.StatusCode >= (HttpStatusCode) ServerSideErrorStatusCode &&
                           response.StatusCode <= (HttpStatusCode) ServerSideErrorStatusCodeEnd;
            }
        }

        public override Exception ConvertResponseToException<T>(T response)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            // A response that yields no exception is reported as InvalidOperationException instead
            // of handing null back to the caller.
            return response.ToException() ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Inclusive bounds of the server-side error range checked in ResponseShouldBeBackedOff.
        /// </summary>
        private const Int32 ServerSideErrorStatusCode = 500;
        private const Int32 ServerSideErrorStatusCodeEnd = 599;
        private const Int32 LocalTimeoutStatusCode = 708;
    }
}
