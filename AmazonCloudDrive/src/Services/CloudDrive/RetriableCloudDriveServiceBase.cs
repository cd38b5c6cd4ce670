/*
 * Abstract retry policy for cloud drive service calls, layered on
 * RetriableService<IBaseHttpResponse>. Subclasses wrap their requests in the base retry loop, and
 * this class answers its questions. It decides whether an exception or a response deserves a
 * back-off. It supplies the status-700 responses used after the retries run out or while the
 * network stays down. It also converts a failed response into an exception. Retry limits and
 * back-off values come from IAppSettings through lambdas handed to the base.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.Minerva;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public abstract class RetriableCloudDriveServiceBase : RetriableService<IBaseHttpResponse>
    {
        private readonly INetworkDetector _network;
        private readonly IAppSettings _appSettings;

        protected RetriableCloudDriveServiceBase(IAppSettings appSettings, Serilog.ILogger logger, INetworkDetector network, IAppStatus appStatus)
            : base(logger, appStatus, appSettings, () => appSettings.CloudDriveServiceRetries,
                () => appSettings.CloudDriveServiceBackOffFactor, () => appSettings.CloudDriveServiceMaxBackOffInSeconds)
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _network = network ?? throw new ArgumentNullException(nameof(network));
        }

        /// <summary>
        /// HTTP response exceptions go through the status-code rules in ResponseShouldBeBackedOff.
        /// Every other exception type is left to the base class rule.
        /// </summary>
        public override Boolean ExceptionShouldBeBackedOff(Exception e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            if (e is AmazonHttpResponseException ex)
            {
                // The exception itself serves as the response, so a thrown and a returned 503 get
                // the same treatment.
                return ResponseShouldBeBackedOff(ex);
            }

            return base.ExceptionShouldBeBackedOff(e);
        }

        [ExcludeFromCodeCoverage]
        public override T GetMaxRetriesExceededResponse<T>(Int32 retries)
        {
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
            // The wait is bounded by CloudDriveNetworkTimeoutInSeconds. A returned default means
            // the network is up and the caller may proceed.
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

            // Checked first, so a success code never reaches the switch.
            if (response.IsSuccessStatusCode)
            {
                return false;
            }

            // Worked cases: 429 or 708 match the explicit cases and retry. 502 reaches the default
            // branch and retries because it lies within 500..599. 400 returns false and is not
            // retried.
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

            // Throws InvalidOperationException when ToException yields null, so the method never
            // returns null.
            return response.ToException() ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Inclusive range of server-side status codes that count as retryable.
        /// </summary>
        private const Int32 ServerSideErrorStatusCode = 500;
        private const Int32 ServerSideErrorStatusCodeEnd = 599;
        private const Int32 LocalTimeoutStatusCode = 708;
    }
}
