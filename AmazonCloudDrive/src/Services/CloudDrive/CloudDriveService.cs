/*
 * Talks to the cloud drive web service: it builds search, aggregation, account and node URLs on
 * the metadata and download endpoints and sends them through the shared AmazonHttpCall helper. It
 * also opens thumbnail and file content through two transfer clients, following one signed
 * redirect. Its longest path is getChanges, which posts a checkpoint, reads the streamed reply one
 * JSON object at a time and hands each page to the caller. It loops page after page, retrying with
 * back-off and rolling back to a recent checkpoint when the stream breaks. All of it shares the
 * injected settings, clients and logger set in the constructor, and transfer rate limits are
 * derived from customer and app settings.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Events;
using Splat;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.Services.CloudDrive;

public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsService
{
    /// <summary>
    /// Shared by every getChanges request so that CreateRequest tags each one with the GetChanges
    /// method name from HealthMetrics.
    /// </summary>
    private readonly AmazonHttpRequestProperties _getChangeRequestProperties =
        new AmazonHttpRequestProperties() { MethodName = HealthMetrics.Request.GetChanges };

    private readonly IAppSettings _appSettings;
    private readonly IAppInfo _appInfo;
    private readonly Mutable<ICustomerSettings> _customerSettingsMutable;
    private readonly IDomainProvider _domainProvider;
    private readonly ILocalization _localization;
    private readonly EndpointsProvider _endpointsProvider;
    private readonly ILogger _logger;
    private ICustomerSettings? _customerSettings;
    private ICloudDriveService? _internalCloudDriveService;

    /// <summary>
    /// Formatted with the node id and resolved against the download host by GetDownloadUrl to form
    /// the thumbnail address.
    /// </summary>
    private const string DownloadMicroServicePath = "v2/download/signed/{0}";
    private const string DownloadServicePath = "nodes/{0}/content";
    private const string UploadHeaderMD5 = "x-amzn-file-md5";
    /// <summary>
    /// Response header read to fill AmazonRequestId on getChanges and download results, including
    /// on error paths.
    /// </summary>
    private const string UploadHeaderRequestId = "x-amzn-RequestId";
    private const string UploadHeaderTraceId = "x-amzn-Trace-Id";

    /// <summary>
    /// Receives the unauthenticated client from the constructor and only sends the request to a
    /// redirect Location, so a signed address is fetched without the access token.
    /// </summary>
    private readonly IHttpClient _redirectedDownloadClient;
    private readonly IHttpClient _fileTransferClient;

    /// <summary>
    /// Set once in the constructor from settings; each yields a value already converted to bytes
    /// per second or milliseconds.
    /// </summary>
    private readonly Func<long> _getMaxDownloadBytesPerSecond;
    private readonly Func<long> _getMaxUploadBytesPerSecond;
    private readonly Func<int> _getMaxSleepTimeInMilliseconds;

    public async Task<AmazonHttpResponse<SearchKeyResponse>> GetSearchKey(SearchContext searchContext,
        string? filter = null, SortOrder sortOrder = SortOrder.Descending, uint? limit = null)
    {
        // The URL carries all search parameters in its query string, so the GET has no body.
        var getUrl = await CreateSearchKeyUrl(searchContext, filter, sortOrder, limit).ConfigureAwait(false);

        return await AmazonHttpCall<SearchKeyResponse>(HttpMethod.Get, getUrl).ConfigureAwait(false);
    }

    private async Task<string> CreateSearchKeyUrl(SearchContext searchContext,
        string? filter, SortOrder sortOrder, uint? limit)
    {
        // Fixed parameters every search carries: resource version V2, time grouping by year, and a
        // sort on content date whose direction comes from sortOrder, giving
        // "['contentProperties.contentDate X']" where X is sortOrder's query string.
        var queryDictionary = new NameValueCollection
        {
            { "searchContext", searchContext.GetQueryValueString() },
            { "resourceVersion", "V2" },
            { "groupByForTime", AggregationGroupBy.Year.GetQueryValueString() },
            { "sort", "['contentProperties.contentDate " + sortOrder.GetQueryValueString() + "']" }
        };

        if (filter != null)
        {
            // The caller's filter is wrapped and always narrowed to media; filter "x" becomes
            // "all:(x) AND type:(PHOTOS OR VIDEOS)". The filter text is inserted as is, so
            // parentheses in it change the grouping.
            queryDictionary.Add("filters", "all:(" + filter + ") AND type:(PHOTOS OR VIDEOS)");
        }

        if (limit != null)
        {
            // A limit of zero is still sent because only null is skipped.
            queryDictionary.Add("limit", limit.Value.ToString());
        }

        var getUrl = await GetMetadataUrl("search?" + queryDictionary.ToUrlEncodedQuery()).ConfigureAwait(false);
        return getUrl;
    }

    private async Task<string> CreateAggregationUrl(AggregationCategory category,
        AggregationContext aggregationContext, uint? limit = null,
        AggregationGroupBy groupBy = AggregationGroupBy.None)
    {
        NameValueCollection queryDictionary = new NameValueCollection();
        queryDictionary.Add("category", category.GetQueryValueString());
        queryDictionary.Add("aggregationContext", aggregationContext.GetQueryValueString());
        // Only the Time category takes a groupBy; for other categories the groupBy argument is
        // ignored and never added to the query.
        if (category == AggregationCategory.Time)
        {
            if (groupBy == AggregationGroupBy.None)
            {
                // Throws, so the groupBy line below is reached only when a grouping was given.
                ThrowResponseException("Aggregation for category time requires a groupBy param");
            }

            queryDictionary.Add("groupBy", groupBy.GetQueryValueString());
        }

        if (limit != null)
        {
            queryDictionary.Add("limit", limit.Value.ToString());
        }

        var getUrl = await GetMetadataUrl("search/aggregation?" + queryDictionary.ToUrlEncodedQuery())
            .ConfigureAwait(false);
        return getUrl;
    }

    /// <summary>
    /// Always throws: it logs the message through App.Logger, then raises
    /// AmazonHttpResponseException with status BadRequest and the message as ErrorDetails, so
    /// callers can handle it like a failed service call.
    /// </summary>
    private void ThrowResponseException(string message)
    {
        App.Logger.Error(message);
        var amazonHttpResponse = new AmazonHttpResponse
        {
            StatusCode = HttpStatusCode.BadRequest,
            ErrorDetails = message
        };
        throw new AmazonHttpResponseException(amazonHttpResponse);
    }

    [CanBeNull]
    public async Task<AmazonHttpResponse<ObservableStream>?> DownloadThumbnail(
        string nodeId,
        string? ownerId = null,
        string? viewBox = null,
        string? fit = null,
        string? cropOffset = null,
        string? cropSize = null,
        int? quality = null)
    {
        // Checked before the try so that a null id surfaces as ArgumentNullException instead of
        // going into the request path.
        if (nodeId == null) throw new ArgumentNullException(nameof(nodeId));
        try
        {
            var microServicePath = string.Format(DownloadMicroServicePath, nodeId);
            var urlBuilder = new UriBuilder(await GetDownloadUrl(microServicePath).ConfigureAwait(false));

            // Starts from any query already on the resolved download URL so that each optional
            // parameter is added next to those values, not in place of them.
            var uni = HttpUtility.ParseQueryString(urlBuilder.Query);
            // Each image option is sent only when given, leaving the service defaults for the
            // rest; quality is sent as its decimal text.
            if (ownerId != null)
            {
                uni.Add("ownerId", ownerId);
            }

            if (viewBox != null)
            {
                uni.Add("viewBox", viewBox);
            }

            if (fit != null)
            {
                uni.Add("fit", fit);
            }

            if (cropOffset != null)
            {
                uni.Add("cropOffset", cropOffset);
            }

            if (cropSize != null)
            {
                uni.Add("cropSize", cropSize);
            }

            if (quality != null)
            {
                uni.Add("quality", quality.Value.ToString());
            }

            urlBuilder.Query = uni.ToString();

            // Progress is discarded with the null reporter; the type passed in becomes
            // ErrorDetails when a failed response carries none.
            return await DownloadFileWithProperties(urlBuilder.ToString(), NullProgress<TransferProgress>.Instance,
                typeof(CloudDriveService)).ConfigureAwait(false);
        }
        catch (AmazonHttpResponseException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            // Log Amazon Response to track the path taken by 404 Errors
            App.Logger.Warning(ex,
                "Thumbnail Unavailable  for node id:{nodeId}, and owner id:{ownerId}",
                nodeId, ownerId);
        }

        // Reached only after a 404; every other failure, including other
        // AmazonHttpResponseException statuses, propagates to the caller.
        return null;
    }

    public async Task<AmazonHttpResponse> SetupAccount()
    {
        var setupAccountUrl = await GetAccountUrl("setup").ConfigureAwait(false);

        // POST to "setup" under the account URL, with no body and NullResponse as the data type.
        return await AmazonHttpCall<NullResponse>(HttpMethod.Post, setupAccountUrl).ConfigureAwait(false);
    }

    public async Task<AmazonHttpResponse<GetAccountInfoResponse>> GetAccountInfo()
    {
        var accountInfoUrl = await GetAccountUrl().ConfigureAwait(false);

        return await AmazonHttpCall<GetAccountInfoResponse>(HttpMethod.Get, accountInfoUrl).ConfigureAwait(false);
    }

    public async Task<AmazonHttpResponse<GetUsageResponse>> GetUsage()
    {
        var usageUrl = await GetAccountUrl("usage").ConfigureAwait(false);

        return await AmazonHttpCall<GetUsageResponse>(HttpMethod.Get, usageUrl).ConfigureAwait(false);
    }

    public async Task<string> GetAccountUrl(string? path = null)
    {
        // The domain provider resolves the account host for the customer's service environment;
        // the metadata-based GetAccountUrlV2 is used only when no provider is set.
        if (_domainProvider != null)
            return await _domainProvider
                .GetHostName(path, DataEnvironment.Account, CustomerSettings?.ServiceEnvironment)
                .ConfigureAwait(false);

        return await GetAccountUrlV2(path).ConfigureAwait(false);
    }

    /// <summary>
    /// Cold observable: each subscription starts a new paged run from the given checkpoint. Pages
    /// are pushed as they are parsed, and the run ends with OnCompleted, or with OnError after
    /// retries are exhausted or a non-stream error occurs.
    /// </summary>
    public IObservable<AmazonHttpResponse<GetChangesResponse>> GetChanges(
        string? checkpoint = null,
        int? limit = null,
        int? chunkSize = null,
        int? maxNodes = null,
        bool? includePurged = null,
        bool continueToEnd = true)
    {
        return Observable.Create<AmazonHttpResponse<GetChangesResponse>>(obs => GetChanges(
            obs.OnNext,
            checkpoint,
            limit,
            chunkSize,
            maxNodes,
            includePurged,
            continueToEnd).ContinueWith(t =>
        {
            // GetBaseException unwraps the AggregateException the task holds, so subscribers see
            // the original AmazonHttpResponseException or GetChangesStreamException.
            if (t.Exception != null)
            {
                obs.OnError(t.Exception.GetBaseException());
            }
            else
            {
                obs.OnCompleted();
            }
        }));
    }

    /// <summary>
    /// Outer loop: one POST per page of changes, starting at currentCheckpoint. Inner loop: up to
    /// CloudDriveServiceRetries attempts for that page. Only GetChangesStreamException is retried;
    /// HTTP and service errors leave at once.
    /// </summary>
    private async Task GetChanges(
        Action<AmazonHttpResponse<GetChangesResponse>> onNext,
        string? checkpoint = null,
        int? limit = null,
        int? chunkSize = null,
        int? maxNodes = null,
        bool? includePurged = null,
        bool continueToEnd = true
        )
    {
        var currentCheckpoint = checkpoint;
        var hasMoreChanges = true;
        // Keeps the recent checkpoints seen in parsed pages; on a broken stream the first entry
        // becomes the restart point, so already delivered pages can be sent to onNext again.
        var lastCheckpoints = new LimitList<string>(3);
        Action<AmazonHttpResponse<GetChangesResponse>> internalOnNext = r =>
        {
            // Checkpoints longer than CloudDriveGetChangesCheckpointMaxSizeInBytes are not kept
            // for rollback, but the page still reaches the caller.
            if (r.Data?.Checkpoint != null && r.Data.Checkpoint.Length <= _appSettings.CloudDriveGetChangesCheckpointMaxSizeInBytes)
            {
                var checkpointValue = r.Data.Checkpoint;
                _logger.Debug("getChanges checkpoint {0}", checkpointValue);
                lastCheckpoints.Add(checkpointValue);
            }

            onNext(r);
        };
        while (hasMoreChanges)
        {
            var retryCount = 1;
            while (retryCount <= _appSettings.CloudDriveServiceRetries)
            {
                // A fresh invoker per attempt wraps the handler resolved from Splat; the
                // single-argument HttpMessageInvoker constructor takes ownership of that handler,
                // so it is disposed at the end of each attempt.
                using var client = new HttpMessageInvoker(Locator.Current.GetService<AmazonDelegatingHandler<CloudDriveHttpMessageHandler>>());
                if (retryCount > 1)
                {
                    // Linear back-off scaled to the configured maximum. With 5 retries and a 30 s
                    // maximum, attempt 2 waits 2/5*30 = 12 s and attempt 5 waits the full 30 s;
                    // the first attempt never waits.
                    var timeToBackOffInSeconds = (double)retryCount /
                                                 _appSettings.CloudDriveServiceRetries *
                                                 _appSettings.CloudDriveServiceMaxBackOffInSeconds;
                    await Task.Delay(TimeSpan.FromSeconds(timeToBackOffInSeconds)).ConfigureAwait(false);
                }

                try
                {
                    var getChangesUrl = await GetMetadataUrl("changes").ConfigureAwait(false);

                    // This writes the parameter itself, so the default limit set on the first page
                    // is reused for every later page.
                    if (continueToEnd && limit == null)
                    {
                        limit = _appSettings.CloudDriveServiceGetChangesLimitSize;
                    }

                    var changesRequest = new GetChangesRequest
                    {
                        checkpoint = currentCheckpoint,
                        limit = limit?.ToString(),
                        chunkSize = chunkSize,
                        maxNodes = maxNodes,
                        includePurged = includePurged?.ToString().ToLowerInvariant()
                    };

                    // Null properties are left out of the JSON body, so a null checkpoint or an
                    // unset option is omitted, not sent as null.
                    var jsonSs = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                    };
                    var request = CreateRequest(HttpMethod.Post, getChangesUrl, _getChangeRequestProperties);
                    request.Headers?.UserAgent.Add(new ProductInfoHeaderValue(this._appInfo.HttpUserAgentName,
                        this._appInfo.Version));
                    request.Content = AddJsonObjectContent(changesRequest, jsonSs);
                    HttpResponseMessage? response = null;
                    String? amznRequestId = null;
                    try
                    {
                        // Counted once per attempt, so retries add to the GetChanges metric.
                        App.AddHealthMetric(HealthMetrics.CloudDriveService.GetChanges, 1, null, LogEventLevel.Information);

                        response = await client.SendAsync(request, CancellationToken.None).ConfigureAwait(false);
                        amznRequestId = response.Headers.GetValue(UploadHeaderRequestId);
                    }
                    catch (Exception ex) when (ex.ToTransferError() == TransferError.NetworkError)
                    {
                        // Only failures ToTransferError classes as network errors are wrapped
                        // here; response is still null at this point, so RequestUrl and
                        // RequestMethod stay null. Other send exceptions propagate unchanged.
                        throw new AmazonHttpResponse<GetChangesResponse>
                        {
                            RequestUrl = response?.RequestMessage?.RequestUri?.ToString(),
                            RequestMethod = response?.RequestMessage?.Method?.ToString(),
                            StatusCode = ErrorCode.NetworkError,
                            Error = "Network Error",
                            ErrorType = "NETWORK_ERROR",
                            ErrorDetails = $"Network errored out on {DateTimeOffset.Now}.",
                            AmazonRequestId = amznRequestId
                        }.ToException(ex);
                    }


                    // A reply without content counts as a service fault: InvalidServiceResponse
                    // when the status was a success, otherwise the real status.
                    if (response!.Content == null)
                    {
                        throw new AmazonHttpResponse<GetChangesResponse>()
                        {
                            RequestUrl = response?.RequestMessage?.RequestUri?.ToString(),
                            RequestMethod = response?.RequestMessage?.Method?.ToString(),
                            StatusCode = response.IsSuccessStatusCode
                                ? ErrorCode.InvalidServiceResponse
                                : response.StatusCode,
                            Error = "Server returned no content.",
                            ErrorType = "unknown",
                            ErrorDetails = null,
                            AmazonRequestId = amznRequestId
                        }.ToException();
                    }


                    if (response.IsSuccessStatusCode == false)
                    {
                        var statusCode = response.StatusCode;
                        AmazonHttpResponse<GetChangesResponse> error;

                        error = new AmazonHttpResponse<GetChangesResponse>
                        {
                            RequestUrl = response?.RequestMessage?.RequestUri?.ToString(),
                            RequestMethod = response?.RequestMessage?.Method?.ToString(),
                            StatusCode = statusCode,
                            Error = "Unknown failure.",
                            ErrorType = (int)statusCode >= 500
                                ? "server-side"
                                : (int)statusCode >= 400
                                    ? "client-side"
                                    : "unknown",
                            ErrorDetails = await response.Content.TryReadAsStringAsync().ConfigureAwait(false),
                            ETag = response.Headers?.ETag?.ToString(),
                            AmazonRequestId = amznRequestId
                        };
                        throw error.ToException();
                    }

                    // Returns the checkpoint of the last page that had nodes, or null if none did;
                    // that null ends the outer loop below.
                    currentCheckpoint = await ProcessGetChangesResponse(response, internalOnNext)
                        .ConfigureAwait(false);
                    // Success leaves the retry loop, so the next page starts again from attempt 1.
                    break;
                }
                catch (GetChangesStreamException ex)
                {
                    App.AddHealthMetric(
                        HealthMetrics.CloudDriveDatabase.GetChangesResponseReadError, 1, null, LogEventLevel.Error);
                    _logger.Warning("getChanges stream failed; retry {0} of {1}", retryCount,
                        _appSettings.CloudDriveServiceRetries);

                    // Rolls back to the first remembered checkpoint; if none was remembered this
                    // becomes null, and the retry posts with no checkpoint field.
                    currentCheckpoint = lastCheckpoints.FirstOrDefault();
                    _logger.Warning("getChanges resetting back {0} checkpoints to {1}",
                        lastCheckpoints.MaximumCount,
                        currentCheckpoint);
                    _logger.Warning(ex, "getChanges failed with  {0}", ex.Message);

                    // On the last allowed attempt the stream error is rethrown and reaches
                    // subscribers through OnError.
                    if (retryCount == _appSettings.CloudDriveServiceRetries)
                    {
                        throw;
                    }
                }

                retryCount++;
            }

            // Non-short-circuit AND of two bools: a single pass when continueToEnd is false;
            // otherwise pages continue until a response yields no checkpoint.
            hasMoreChanges = (currentCheckpoint != null) & continueToEnd;
        }
    }

    /// <summary>
    /// Reads the reply as a sequence of JSON objects via GetChangesStreamReader. For each segment
    /// it deserializes the first object into a GetChangesResponse and passes it to onNext. It stops
    /// at an object marked End. Service errors keep their type; any other read failure becomes
    /// GetChangesStreamException so GetChanges can retry it.
    /// </summary>
    private async Task<string?> ProcessGetChangesResponse(HttpResponseMessage response, Action<AmazonHttpResponse<GetChangesResponse>> onNext)
    {
        string? nextCheckpoint = null;
        try
        {
            using Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            using BufferedStream bufferedStream =
                new BufferedStream(stream, _appSettings.CloudDriveServiceDownloadNetworkBuffer);

            using (GetChangesStreamReader sr = new GetChangesStreamReader(bufferedStream))
            {
                while (!sr.EndOfStream)
                {
                    // A new JsonTextReader per segment; tokens before the first StartObject are
                    // skipped, and the break after one object moves on to the next segment.
                    var jsonTextReader = sr.GetJsonTextReader();
                    var serializer = new JsonSerializer();
                    var changesResponse = default(GetChangesResponse);
                    while (jsonTextReader.Read())
                    {
                        if (jsonTextReader.TokenType == JsonToken.StartObject)
                        {
                            changesResponse = serializer.Deserialize<GetChangesResponse>(jsonTextReader);

                            // A null object or one whose embedded status is not a success aborts
                            // the whole reply; the embedded status is used when present, otherwise
                            // InvalidServiceResponseContent.
                            if (changesResponse == null || changesResponse.IsSuccessStatusCode == false)
                            {
                                throw new AmazonHttpResponse<GetChangesResponse>()
                                {
                                    RequestUrl = response?.RequestMessage?.RequestUri?.ToString(),
                                    RequestMethod = response?.RequestMessage?.Method?.ToString(),
                                    StatusCode =
                                        (HttpStatusCode?)changesResponse?.StatusCode ??
                                        ErrorCode.InvalidServiceResponseContent,
                                    Error = "Unknown error occured",
                                    ErrorType = "unknown",
                                }.ToException();
                            }

                            // The End marker carries no page for the caller; the checkpoint
                            // gathered so far is returned at once, so pages after it are never
                            // read.
                            if (changesResponse.End)
                            {
                                return nextCheckpoint;
                            }

                            // Only pages that carry nodes move the checkpoint. Pages A (nodes,
                            // checkpoint c1), then B (no nodes, checkpoint c2), then End return
                            // c1.
                            if (changesResponse?.Nodes?.Any() == true)
                            {
                                nextCheckpoint = changesResponse?.Checkpoint;
                            }

                            AmazonHttpResponse<GetChangesResponse> amzResponse;
                            amzResponse = new AmazonHttpResponse<GetChangesResponse>()
                            {
                                RequestUrl = response?.RequestMessage?.RequestUri?.ToString(),
                                RequestMethod = response?.RequestMessage?.Method?.ToString(),
                                StatusCode = (HttpStatusCode)changesResponse.StatusCode,
                                Data = changesResponse
                            };

                            onNext(amzResponse);
                            break;
                        }
                    }
                }
            }
        }
        catch (AmazonHttpResponseException)
        {
            // Lets service errors through unchanged so that the generic handler below does not
            // turn them into retryable stream errors.
            throw;
        }
        catch (Exception ex)
        {
            throw new GetChangesStreamException(ex.Message, ex);
        }

        return nextCheckpoint;
    }

    public CloudDriveService(IHttpClient httpClient,
        IHttpClient unauthenticatedUploadClient,
        IHttpClient uploadClient,
        IAppSettings appSettings,
        IAppInfo appInfo,
        Mutable<ICustomerSettings> customerSettings,
        IDomainProvider domainProvider,
        ILocalization localization,
        EndpointsProvider endpointsProvider,
        ILogger logger) :
        base(httpClient)
    {
        // The upload clients are checked by hand because they are stored before the
        // null-coalescing checks on the other dependencies; httpClient goes straight to the base
        // class.
        if (unauthenticatedUploadClient == null)
            throw new ArgumentNullException(nameof(unauthenticatedUploadClient));
        if (uploadClient == null) throw new ArgumentNullException(nameof(uploadClient));
        _redirectedDownloadClient = unauthenticatedUploadClient;
        _fileTransferClient = uploadClient;

        _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
        _appInfo = appInfo ?? throw new ArgumentNullException(nameof(appInfo));
        _customerSettingsMutable = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
        _domainProvider = domainProvider ?? throw new ArgumentNullException(nameof(domainProvider));
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
        _endpointsProvider = endpointsProvider ?? throw new ArgumentNullException(nameof(endpointsProvider));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Takes the larger of the customer's and the app's download rate in kilobytes per second,
        // falling back to the app rate when no customer settings exist, then converts it to bytes:
        // customer 500 and app 1000 give 1000*1024 = 1,024,000. The lambda is wrapped by
        // CacheHelper.CacheValue with a ten-second span.
        _getMaxDownloadBytesPerSecond = CacheHelper.CacheValue(() => Math.Max(
            CustomerSettings?.DownloadTransferKiloBytesPerSecond ?? _appSettings.NetworkThrottlingMaxDownloadTransferKiloBytesPerSecond,
            _appSettings.NetworkThrottlingMaxDownloadTransferKiloBytesPerSecond) * 1024L, TimeSpan.FromSeconds(10));

        // Same rule for uploads: the larger of the customer and app upload rates in kilobytes per
        // second, times 1024.
        _getMaxUploadBytesPerSecond = CacheHelper.CacheValue(() => Math.Max((
            CustomerSettings?.UploadTransferKiloBytesPerSecond ?? _appSettings.NetworkThrottlingMaxUploadTransferKiloBytesPerSecond),
            _appSettings.NetworkThrottlingMaxUploadTransferKiloBytesPerSecond) * 1024L, TimeSpan.FromSeconds(10));

        // Converts the configured maximum sleep from seconds to milliseconds, for example 5 s
        // gives 5000.
        _getMaxSleepTimeInMilliseconds = CacheHelper.CacheValue(() => (_appSettings.NetworkThrottlingMaxSleepTimeInSeconds * 1000), TimeSpan.FromSeconds(10));
    }

    public async Task<AmazonHttpResponse<GetNodeIdForLocalIdResponse>> GetNodeIdForLocalId(string localId)
    {
        if (localId == null) throw new ArgumentNullException(nameof(localId));

        // The local id is added to the path as given, without escaping.
        var getCollectionUrl = await GetMetadataUrl("nodes/idForLocalId/" + localId).ConfigureAwait(false);

        return await AmazonHttpCall<GetNodeIdForLocalIdResponse>(HttpMethod.Get, getCollectionUrl)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// The account URL on the metadata endpoint: ".../account" or ".../account/PATH".
    /// </summary>
    private Task<string> GetAccountUrlV2(string? path)
    {
        // A leading slash is stripped so that "/usage" and "usage" both give "account/usage"; null
        // or empty gives plain "account".
        return GetMetadataUrl(string.IsNullOrEmpty(path) ? "account" : "account/" + path.TrimStart('/'));
    }

    /// <summary>
    /// A created node comes back in the legacy shape; on success the full node is read again by
    /// its id, otherwise the failure is returned with the same fields.
    /// </summary>
    private async Task<AmazonHttpResponse<Node>> TryGetCompleteNode(AmazonHttpResponse<LegacyUploadResponseNode> response)
    {
        // A success without a node id is not fetched again; it is copied below as it stands.
        if (response.IsSuccessStatusCode && response.Data?.NodeId != null)
        {
            return await GetNode(response.Data.NodeId).ConfigureAwait(false);
        }

        return new AmazonHttpResponse<Node>
        {
            RequestUrl = response.RequestUrl,
            RequestMethod = response.RequestMethod,
            StatusCode = response.StatusCode,
            ETag = response.ETag,
            AmazonRequestId = response.AmazonRequestId,
            Error = response.Error,
            ErrorType = response.ErrorType,
            ErrorDetails = response.ErrorDetails,
            Data = response.Data
        };
    }

    /// <summary>
    /// Opens the content at url (optionally one byte range) through the authenticated transfer
    /// client. A redirect to a signed address is followed once without the access token. Any
    /// failure throws an AmazonHttpResponseException; on success the open stream owns the
    /// response.
    /// </summary>
    private async Task<AmazonHttpResponse<ObservableStream>> DownloadFileWithProperties(string url,
        IProgress<TransferProgress> progress, Type caller, long? byteFrom = null, long? byteTo = null,
        CancellationToken cancellationToken = default)
    {
        var request = CreateRequest(HttpMethod.Get, url);
        if (byteFrom != null || byteTo != null)
        {
            // An open start defaults to byte 0 and an open end reads to the end of the file:
            // byteFrom 100 with no byteTo asks for bytes=100-, byteTo 99 alone asks for
            // bytes=0-99.
            request.Headers.Range = new RangeHeaderValue(byteFrom ?? 0, byteTo);
        }

        var response = await _fileTransferClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // Any 3xx with a Location header is followed exactly once; a second redirect is not
        // followed and is treated as a failure below.
        if ((int)response.StatusCode >= 300 && (int)response.StatusCode <= 399 && response.Headers.Location != null)
        {
            var redirect = new HttpRequestMessage(HttpMethod.Get, response.Headers.Location);
            // The same byte range is asked of the redirect target, and the first response is
            // released before the second request is sent.
            redirect.Headers.Range = request.Headers.Range;
            response.Dispose();
            response = await _redirectedDownloadClient.SendAsync(redirect, cancellationToken).ConfigureAwait(false);
        }

        if (!response.IsSuccessStatusCode)
        {
            var error = await response.TryReadAsAmazonResponseAsync().ConfigureAwait(false);
            // Marks which caller made the failing download when the service gave no details.
            error.ErrorDetails ??= caller.Name;
            throw error.ToException();
        }

        // The response is not disposed here: DownloadStream receives it along with the content
        // stream, so whoever disposes the returned stream ends the connection.
        var content = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        return new AmazonHttpResponse<ObservableStream>
        {
            RequestUrl = response.RequestMessage?.RequestUri?.ToString(),
            RequestMethod = response.RequestMessage?.Method?.ToString(),
            StatusCode = response.StatusCode,
            ETag = response.Headers.ETag?.ToString(),
            AmazonRequestId = response.Headers.GetValue(UploadHeaderRequestId),
            Data = new ObservableStream(new DownloadStream(content, response), true)
        };
    }
}
