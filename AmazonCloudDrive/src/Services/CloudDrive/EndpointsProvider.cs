using System;
using System.Net.Http;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Weblab;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Provides a caching wrapper around IEndpointsService, as endpoint data changes infrequently.
    /// </summary>
    public sealed class EndpointsProvider : IEndpointsProvider, IDisposable
    {
        private readonly Lazy<IEndpointsService> _cloudDriveService;
        private readonly Lazy<ICloudDriveAccountService> _cloudDriveAccountService;
        private readonly IAppSettings _appSettings;
        private readonly IRemoteExperimentHelper _remoteExperimentHelper;
        private readonly ILogger _logger;
        private readonly Subject<GetEndpointsResponse> _endpointsChangingSubject =
            new Subject<GetEndpointsResponse>();

        // This lock is thread safe and awaitable.
        private readonly SemaphoreSlim _endpointsUpdating = new SemaphoreSlim(1);

        /// <summary>
        /// Guards _disposed and _cdasMigrationMatchTask together, so that starting a comparison and
        /// disposing cannot interleave.
        /// </summary>
        private readonly object _cdasMigrationMatchLock = new object();
        private readonly CancellationTokenSource _disposeCancellation = new CancellationTokenSource();

        private DateTimeOffset _endpointsLastChecked;
        private AmazonHttpResponse<GetEndpointsResponse> _endpoints;
        private Task _cdasMigrationMatchTask;
        private bool _disposed;

        /// <summary>
        /// Public EndpointsProvider constructor
        /// </summary>
        /// <param name="cloudDriveService">Type Lazy<IEndpointsService>. IEndpointsService to fetch endpoints from.</param>
        /// <param name="cloudDriveAccountService">Type Lazy<ICloudDriveAccountService>. ICloudDriveAccountService to fetch endpoints from when
        /// endpoint source is set to CDAS.</param>
        /// <param name="appSettings">Type IAppSettings. Settings to indicate whether or not endpoint cache is expired.</param>
        /// <param name="remoteExperimentHelper">Type IRemoteExperimentHelper. Experiment helper to determine which endpoint source to use.</param>
        /// <param name="logger">Type ILogger. Logs errors.</param>
        public EndpointsProvider(Lazy<IEndpointsService> cloudDriveService, Lazy<ICloudDriveAccountService> cloudDriveAccountService,
            IAppSettings appSettings, IRemoteExperimentHelper remoteExperimentHelper, ILogger logger)
        {
            if(cloudDriveService == null)
            {
                throw new ArgumentNullException(nameof(cloudDriveService));
            }
            if(cloudDriveAccountService == null)
            {
                throw new ArgumentNullException(nameof(cloudDriveAccountService));
            }
            if(appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }
            if(remoteExperimentHelper == null)
            {
                throw new ArgumentNullException(nameof(remoteExperimentHelper));
            }
            if(logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            _cloudDriveService = cloudDriveService;
            _cloudDriveAccountService = cloudDriveAccountService;
            _appSettings = appSettings;
            _remoteExperimentHelper = remoteExperimentHelper;
            _logger = logger;
        }

        /// <summary>
        /// Predicate indicates whether or not the current endpoints in cache have expired.
        /// </summary>
        /// <returns>If endpoints cache has expired.</returns>
        public bool EndpointsExpired => _endpoints == null ||
                                        (TimestampHelper.UtcNow() - _endpointsLastChecked) >
                                        TimeSpan.FromSeconds(_appSettings.CloudDriveEndpointsCacheAgeInSeconds);

        /// <summary>
        /// Emits the endpoints whenever a new acceptable response is cached.
        /// </summary>
        public IObservable<GetEndpointsResponse> EndpointsChanging => _endpointsChangingSubject;

        /// <summary>
        /// Gets cached endpoints. Fetches latest endpoints from service if cache is expired.
        /// </summary>
        /// <returns>Task containing the endpoints AmazonHttpResponse from cache.</returns>
        /// <exception cref="Exception">
        /// Thrown when AmazonHttpResponse is unsuccessful and no cache exists.
        /// </exception>
        public async Task<AmazonHttpResponse<GetEndpointsResponse>> GetCachedEndpoints()
        {
            // Checked before the semaphore so that the common case, a fresh cache, returns without
            // waiting.
            if(EndpointsExpired)
            {
                // enter the lock and wait until it's available
                await _endpointsUpdating.WaitAsync().ConfigureAwait(false);

                try
                {
                    // Need to check expiration status again
                    if(EndpointsExpired)
                    {
                        var responseObj = await GetEndpoints().ConfigureAwait(false);

                        // The response is unsuccessful and we don't have a cache. Throw an exception
                        if(_endpoints == null)
                        {
                            // Only reached when no endpoints have ever been cached. If a cache
                            // exists, a failed fetch is not reported to the caller, and the older
                            // endpoints are returned.
                            throw responseObj.ToException();
                        }
                    }
                }
                finally
                {
                    _endpointsUpdating.Release();
                }
            }

            // Each path that reaches this line either sets _endpoints or throws, so the guard only
            // protects against an unexpected state.
            return _endpoints ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Replaces the cache and notifies subscribers only on a successful response. A failed or
        /// null response leaves the previous cache in place.
        /// </summary>
        private void CacheIfAcceptable(AmazonHttpResponse<GetEndpointsResponse> responseObj)
        {
            if(IsAcceptable(responseObj))
            {
                _endpoints = responseObj;
                // Subscribers run synchronously on the fetching thread. When called from
                // GetCachedEndpoints, this happens while the update semaphore is held.
                _endpointsChangingSubject.OnNext(_endpoints);
                _logger.Information("Endpoints Changed");
            }

            // Every acceptable response is successful, so the timestamp resets whenever any cache
            // exists, even when this fetch failed. A failed refresh therefore keeps serving the
            // old endpoints for another full cache age before retrying.
            if(_endpoints != null && _endpoints.IsSuccessStatusCode)
            {
                _endpointsLastChecked = TimestampHelper.UtcNow();
            }
        }

        private static bool IsAcceptable(AmazonHttpResponse<GetEndpointsResponse> response) =>
            response != null && response.IsSuccessStatusCode;

        /// <summary>
        /// Fires a fire-and-forget background task that calls CDAS's GetEndpoint and emits a match/mismatch
        /// healthmetric for the CDAS migration endpoint-source experiment. Swallows all exceptions.
        /// </summary>
        private void StartCdasMigrationMatch(GetEndpointsResponse authoritativeCds)
        {
            // Null means the CDS fetch failed, so there is no authoritative answer to compare
            // against and no metric is emitted.
            if(authoritativeCds == null)
            {
                return;
            }

            // Don't stack up multiple comparisons against the endpoint-fetch path — only one in flight at a time.
            lock(_cdasMigrationMatchLock)
            {
                // Allows at most one comparison at a time, and none after Dispose. A refresh that
                // arrives while one is running is dropped rather than queued.
                if(_disposed || (_cdasMigrationMatchTask != null && !_cdasMigrationMatchTask.IsCompleted))
                {
                    return;
                }

                // The task is stored while the lock is held so that Dispose always sees the
                // comparison that is in flight, or sees that none was started.
                _cdasMigrationMatchTask = RunCdasMigrationMatch(authoritativeCds, _disposeCancellation.Token);
            }
        }

        private async Task RunCdasMigrationMatch(GetEndpointsResponse authoritativeCds, CancellationToken cancellationToken)
        {
            // Runs in the background and must never throw. The cancellation filter below only
            // quietly ignores cancellation caused by this provider's own token. Any other
            // exception, including a cancellation from another source, is reported as FetchError.
            try
            {
                var response = await _cloudDriveAccountService.Value.GetEndpoints(cancellationToken).ConfigureAwait(false);

                if(!IsAcceptable(response))
                {
                    App.AddHealthMetricWithPivot(HealthMetrics.Endpoints.CdasMigrationMatch,
                        Pivots.CdasMigrationMatch.FetchError);

                    return;
                }

                var result = EndpointsMigrationComparer.Compare(authoritativeCds, response.Data);

                if(result.IsMatch)
                {
                    App.AddHealthMetricWithPivot(HealthMetrics.Endpoints.CdasMigrationMatch, Pivots.CdasMigrationMatch.Match);
                    return;
                }

                App.AddHealthMetricWithPivot(HealthMetrics.Endpoints.CdasMigrationMatch,
                    Pivots.CdasMigrationMatch.Mismatch);

                foreach(var mismatchedField in result.MismatchedFields)
                {
                    App.AddHealthMetricWithPivot(HealthMetrics.Endpoints.CdasMigrationMatch, mismatchedField);
                }
            }
            catch(OperationCanceledException) when(cancellationToken.IsCancellationRequested)
            {
                // Provider disposed mid-fetch — nothing to report.
            }
            catch(Exception ex)
            {
                // Never let the comparison disturb the live path.
                try
                {
                    App.AddHealthMetricWithPivot(HealthMetrics.Endpoints.CdasMigrationMatch,
                        Pivots.CdasMigrationMatch.FetchError);

                    _logger.Warning(ex, "CDAS migration-match GetEndpoint fetch failed");
                }
                catch
                {
                    // Swallow even logging failures
                }
            }
        }

        /// <summary>
        /// Returns the content URL, naively composed of the base path and the path provided.
        /// </summary>
        /// <param name="path">Type string. Path to file.</param>
        /// <returns>Task containing the URL.</returns>
        [ItemNotNull]
        public async Task<string> GetContentUrl([NotNull] string path)
        {
            if(path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            var endpoints = (GetEndpointsResponse)await GetCachedEndpoints().ConfigureAwait(false);
            return endpoints.contentUrl + path;
        }

        /// <summary>
        /// Returns the download URL, naively composed of the base path and the path provided.
        /// </summary>
        /// <param name="path">Type string. Path to file.</param>
        /// <returns>Task containing the URL.</returns>
        [ItemNotNull]
        public async Task<string> GetDownloadUrl([NotNull] string path)
        {
            if(path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            var endpoints = (GetEndpointsResponse)await GetCachedEndpoints().ConfigureAwait(false);
            // Only null or empty counts as missing here. A whitespace-only download URL is used as
            // it is, unlike the upload check below.
            if(string.IsNullOrEmpty(endpoints.downloadServiceUrl))
            {
                App.AddHealthMetricWithPivot(HealthMetrics.Endpoints.Download,
                    Pivots.Endpoints.FallbackContentUrl);

                return endpoints.contentUrl + path;
            }

            App.AddHealthMetricWithPivot(HealthMetrics.Endpoints.Download, Pivots.Endpoints.DownloadUrl);

            return endpoints.downloadServiceUrl + path;
        }

        /// <summary>
        /// Returns the upload URL, naively composed of the base path and the path provided.
        /// </summary>
        /// <param name="path">Type string. Path to file.</param>
        /// <returns>Task containing the URL.</returns>
        [ItemNotNull]
        public async Task<string> GetUploadUrl([NotNull] string path)
        {
            if(path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            var endpoints = (GetEndpointsResponse)await GetCachedEndpoints().ConfigureAwait(false);
            // Null, empty or whitespace-only counts as missing, and upload falls back to
            // contentUrl.
            if(string.IsNullOrWhiteSpace(endpoints.uploadServiceUrl))
            {
                App.AddHealthMetricWithPivot(HealthMetrics.Endpoints.Upload,
                    Pivots.Endpoints.FallbackContentUrl);

                return endpoints.contentUrl + path;
            }

            App.AddHealthMetricWithPivot(HealthMetrics.Endpoints.Upload, Pivots.Endpoints.UploadUrl);

            return endpoints.uploadServiceUrl + path;
        }

        /// <summary>
        /// Returns the metadata URL, naively composed of the base path and the path provided.
        /// </summary>
        /// <param name="path">Type string. Path to file.</param>
        /// <returns>Task containing the URL.</returns>
        [ItemNotNull]
        public async Task<string> GetMetadataUrl([NotNull] string path)
        {
            if(path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            var endpoints = (GetEndpointsResponse)await GetCachedEndpoints().ConfigureAwait(false);
            return endpoints.metadataUrl + path;
        }

        /// <summary>
        /// Returns the thumbnail URL, composed of the thumbnail base path and the node id provided.
        /// </summary>
        /// <param name="nodeId">Type string. Id of the node.</param>
        /// <returns>Task containing the URL.</returns>
        [ItemNotNull]
        public async Task<string> GetThumbnailUrl([NotNull] string nodeId)
        {
            if(nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId));
            }

            var endpoints = (GetEndpointsResponse)await GetCachedEndpoints().ConfigureAwait(false);
            // The base is concatenated with no separator added. A base of "base/" and nodeId "abc"
            // gives "base/v1/thumbnail/abc", so the base must end with a slash.
            return endpoints.thumbnailServiceUrl + $"v1/thumbnail/{nodeId}";
        }

        /// <summary>
        /// Fetches the latest endpoints from the service, depending on the state of the weblab treatment,
        /// and updates the cache. Does not check cache expiration or value.
        /// </summary>
        /// <returns>Task containing the AmazonHttpResponse with the GetEndpointsResponse. AmazonHttpResponse contains the HttpStatusCode and ResponseHeaders</returns>
        public async Task<AmazonHttpResponse<GetEndpointsResponse>> GetEndpoints()
        {
            var probabilisticTreatment = _remoteExperimentHelper.GetTreatment(_appSettings.EnableGetEndpointsOnCdas);

            // T2 takes endpoints from CDAS only and runs no comparison. T1 and every other
            // treatment use CDS, and only T1 also starts the background comparison.
            if(probabilisticTreatment == "T2")
            {
                _logger.Information("GetEndpoints using CDAS ({Treatment})", probabilisticTreatment);

                var cdasResponse = await _cloudDriveAccountService.Value.GetEndpoints().ConfigureAwait(false);
                CacheIfAcceptable(cdasResponse);

                return cdasResponse;
            }

            // CDS is the default source for every treatment other than T2.
            var cdsResponse = await _cloudDriveService.Value.GetEndpoints().ConfigureAwait(false);
            CacheIfAcceptable(cdsResponse);

            // cell 1 only: also call CDAS's GetEndpoint in the background
            // purely to compare it against CDS's answer.
            if(probabilisticTreatment == "T1")
            {
                // Only data from a successful CDS response is compared. A failed fetch passes
                // null, and StartCdasMigrationMatch then does nothing.
                var authoritativeCds = cdsResponse is { IsSuccessStatusCode: true } ? cdsResponse.Data : null;
                StartCdasMigrationMatch(authoritativeCds);
            }

            return cdsResponse;
        }

        /// <summary>
        /// Disposes resources
        /// </summary>
        public void Dispose()
        {
            Task cdasMigrationTask;

            lock(_cdasMigrationMatchLock)
            {
                // A second call to Dispose returns here, so the resources below are released only
                // once.
                if(_disposed)
                {
                    return;
                }

                _disposed = true;
                // Cancelling here ends any CDAS fetch that is still in flight, so the wait below
                // does not last for a full network call.
                _disposeCancellation.Cancel();
                cdasMigrationTask = _cdasMigrationMatchTask;
            }

            if(cdasMigrationTask != null)
            {
                try
                {
                    // Blocks until the background comparison has finished. Because that task
                    // catches its own exceptions, cancellation is the only expected error here.
                    cdasMigrationTask.GetAwaiter().GetResult();
                }
                catch(OperationCanceledException)
                {
                    // Expected when dispose cancels an in-flight CDAS migration match fetch. Nothing to report.
                }
            }

            // The token source is disposed only after the comparison task has completed, so the
            // task never observes a disposed token source.
            _disposeCancellation.Dispose();
            _endpointsChangingSubject.Dispose();
            _endpointsUpdating.Dispose();
        }
    }
}
