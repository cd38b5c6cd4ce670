/*
 * Wraps every outgoing cloud drive request. It adds a device source header from the customer
 * settings, fetches an access token and attaches it with the encoded app id, and then hands the
 * request to the base Amazon handler. Whether that call returns or throws, it records a request
 * health metric, adds a 429 metric pivoted on the method name, and tries to write a crash log.
 * GetCrashType picks which responses become crash logs, ComposeResponse builds the report text,
 * and the account info is read only for that report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.CloudDrive;

public class CloudDriveHttpMessageHandler : AmazonHttpMessageHandler
{
    public const string AccessTokenHeaderName = "x-amz-access-token";
    public const string AppId = "APP_ID_PLACEHOLDER";
    public const string AppIdHeaderName = "x-amz-clouddrive-appid";
    public const string SourceHeaderName = "x-amzn-clouddrive-source";

    /// <summary>
    /// Computed once when the type is initialized, so every request sends the same header value.
    /// </summary>
    public static readonly string EncodedAppId = EncodeAppId(CloudDriveHttpMessageHandler.AppId);

    /// <summary>
    /// Base64-encodes the UTF-8 bytes and strips '=' padding, which can only appear at the end;
    /// e.g. 5 bytes give 8 Base64 characters ending in one '=', leaving 7.
    /// </summary>
    private static string EncodeAppId(string appId)
    {
        var bytes = Encoding.UTF8.GetBytes(appId);
        var base64 = Convert.ToBase64String(bytes);
        return base64.Replace("=", string.Empty);
    }

    private readonly IAccountInfo _accountInfo;
    private readonly IAuthService _authService;
    /// <summary>
    /// Invoked as a delegate on each request, so a change to the settings applies to the next call
    /// without rebuilding the handler.
    /// </summary>
    private readonly Mutable<ICustomerSettings> _customerSettings;
    private readonly IHealthMetricService _healthMetricService;

    /// <summary>
    /// Every dependency is null-checked; uriRedactor is only passed to the base class and not kept
    /// here.
    /// </summary>
    public CloudDriveHttpMessageHandler(IAccountInfo accountInfo,
        IAuthService authService,
        Mutable<ICustomerSettings> customerSettings,
        IUriRedactor uriRedactor,
        IHealthMetricService healthMetricService)
        : base(uriRedactor)
    {
        if (accountInfo==null)
        {
            throw new ArgumentNullException(nameof(accountInfo), "[NullGuard] accountInfo is null.");
        }
        if (authService==null)
        {
            throw new ArgumentNullException(nameof(authService), "[NullGuard] authService is null.");
        }
        if (customerSettings==null)
        {
            throw new ArgumentNullException(nameof(customerSettings), "[NullGuard] customerSettings is null.");
        }
        if (uriRedactor==null)
        {
            throw new ArgumentNullException(nameof(uriRedactor), "[NullGuard] uriRedactor is null.");
        }
        if (healthMetricService==null)
        {
            throw new ArgumentNullException(nameof(healthMetricService), "[NullGuard] healthMetricService is null.");
        }
        _accountInfo = accountInfo;
        _authService = authService;
        _customerSettings = customerSettings;
        _healthMetricService = healthMetricService;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        if (request == null) throw new ArgumentNullException(nameof(request));

        // Add sourceId to request headers
        var customerSettings = _customerSettings();
        // Null settings or a blank DeviceSourceId skip the header entirely rather than sending an
        // empty value.
        if (!string.IsNullOrWhiteSpace(customerSettings?.DeviceSourceId))
            request.Headers.Add(SourceHeaderName, customerSettings.DeviceSourceId);

        var loggerSourceContextValue = "";
        var logger = App.Logger;

        // x-amzn-RequestId is preferred; x-amz-request-id is only consulted when the first is
        // absent, and with neither the logger keeps no source context.
        var requestId = HttpExtensions.GetValue(request.Headers, "x-amzn-RequestId") ??
                        HttpExtensions.GetValue(request.Headers, "x-amz-request-id");
        if (requestId != null) loggerSourceContextValue += $"request: {requestId}";

        if (!string.IsNullOrEmpty(loggerSourceContextValue))
            logger = logger.ForContext(Serilog.Core.Constants.SourceContextPropertyName, loggerSourceContextValue);

        logger.Write(LogEventLevel.Verbose, "Getting access token for request.");
        // The token is awaited before the base handler runs because the header must already be on
        // the request when it is sent.
        var accessToken = await _authService.GetAccessTokenAsync().ConfigureAwait(false);
        request.Headers?.Add(AccessTokenHeaderName, accessToken.Value);
        request.Headers?.Add(AppIdHeaderName, EncodedAppId);

        HttpResponseMessage response = null;
        // Starts from default properties so the 429 metric below always has an object to read
        // MethodName from, even when the request carries no properties.
        AmazonHttpRequestProperties httpProperties = new AmazonHttpRequestProperties();
        if (request.Properties != null)
        {
            httpProperties = new AmazonHttpRequestProperties(request.Properties);
        }

        // If the base call throws, response stays null; the finally block still counts the
        // request, skips the 429 metric, and GetCrashType returns null, so no crash log is written
        // before the exception propagates.
        try
        {
            logger.Write(LogEventLevel.Verbose, "Passing request through to {0}.", nameof(AmazonHttpMessageHandler));
            response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // Counted for every attempt, successful or not, before the status is inspected.
            _healthMetricService.AddHealthMetric(HealthMetrics.CloudDriveService.Request);

            if (response != null && response.StatusCode == HttpStatusCode.TooManyRequests)
            {
                this.AddHealthMetricForTooManyRequests(httpProperties);
            }
            // Awaited inside finally; WriteCrashLogForDebugging catches its own exceptions so it
            // cannot replace the request's outcome.
            await this.WriteCrashLogForDebugging(request, response).ConfigureAwait(false);
        }

        return response;
    }

    /// <summary>
    /// Pivots the fatal metric on the request's method name so throttling can be told apart per
    /// operation.
    /// </summary>
    private void AddHealthMetricForTooManyRequests(AmazonHttpRequestProperties httpProperties)
    {
        _healthMetricService.AddHealthMetricWithPivot(
            HealthMetrics.Fatal.TooManyRequests, httpProperties.MethodName);
    }

    /// <summary>
    /// Reads the body only for a 403 on a POST whose path contains "/upload", since that is the
    /// only case where GetCrashType parses it for an error code. A failed read leaves the content
    /// empty. The outer catch swallows everything so diagnostics never fail the request.
    /// </summary>
    private async Task WriteCrashLogForDebugging(
        HttpRequestMessage request,
        HttpResponseMessage response)
    {
        try
        {
            var responseContent = string.Empty;
            if ((request?.Method == HttpMethod.Post
                && (request?.RequestUri?.AbsolutePath.Contains("/upload") ?? false)
                && response?.StatusCode == HttpStatusCode.Forbidden)
                && response.Content != null)
            {
                try
                {
                    responseContent = await response.Content.TryReadAsStringAsync().ConfigureAwait(false);
                }
                catch
                {
                    // do nothing
                }
            }
            var crashType = GetCrashType(request, response, responseContent);
            if (crashType.HasValue)
            {
                // Only reached when GetCrashType returned a value, which already guarantees
                // request and response are non-null.
                var amazonResponse = await ComposeResponse(crashType.Value, request, response, responseContent).ConfigureAwait(false);
                if (amazonResponse != null)
                {
                    App.WriteCrashLog(crashType.Value, new AmazonHttpResponseException(amazonResponse));
                }
            }
        } catch (Exception) {
        }
    }

    /// <summary>
    /// Builds a text report of request headers, response headers, body, reason phrase and account
    /// state. The access token header is left out of both header lists. It reads the response body
    /// again independently of the content already passed in.
    /// </summary>
    [CanBeNull]
    private async Task<AmazonHttpResponse> ComposeResponse(
        HealthMetrics.Crash crash,
        HttpRequestMessage request,
        HttpResponseMessage response,
        string responseContent)
    {
        var responseDetails = new StringBuilder();
        if (request.Headers != null)
        {
            responseDetails.AppendLine("Request Headers:");
            foreach (var keyValuePair in request.Headers)
            {
                if (keyValuePair.Key != AccessTokenHeaderName)  // filter this content
                    responseDetails.AppendLine($"{keyValuePair.Key}: {string.Join(", ", keyValuePair.Value)}");
            }
            // The request id line is written even when the header is missing, leaving the value
            // blank.
            responseDetails.AppendLine($"RequestId: {HttpExtensions.GetValue(request.Headers, "x-amzn-RequestId")}");
        }
        if (response.Headers != null)
        {
            responseDetails.AppendLine("Response Headers:");
            foreach (var keyValuePair in response.Headers)
            {
                if (keyValuePair.Key != AccessTokenHeaderName) // filter this content
                    responseDetails.AppendLine($"{keyValuePair.Key}: {string.Join(", ", keyValuePair.Value)}");
            }
            responseDetails.AppendLine($"ResponseId: {HttpExtensions.GetValue(response.Headers, "x-amzn-RequestId")}");
            // Included because the redirect crash type is a 302, where Location shows the redirect
            // target.
            var location = response.Headers.Location;
            responseDetails.AppendLine($"Location: {location}");
        }

        if (response.Content != null)
        {
            var content = await response.Content.TryReadAsStringAsync().ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(content))
            {
                responseDetails.AppendLine($"Content: {content}");
            }
        }

        responseDetails.AppendLine($"ReasonPhrase: {response.ReasonPhrase}");
        responseDetails.AppendLine($"AccountInfo:");
        responseDetails.AppendLine($"  Available: {_accountInfo.Available}");
        responseDetails.AppendLine($"  HasPrimeBenefit: {_accountInfo.HasPrimeBenefit}");
        // Plans are joined with single spaces, e.g. ["a", "b"] prints "a b"; null Plans prints
        // nothing.
        responseDetails.AppendLine($"  Plans: {_accountInfo.Plans?.Aggregate((i, j) => i + " " + j)}");
        responseDetails.AppendLine($"  Quota: {_accountInfo.Quota}");
        responseDetails.AppendLine($"  Status: {_accountInfo.Status}");
        responseDetails.AppendLine($"  Subscription: {_accountInfo.Subscription}");
        responseDetails.AppendLine($"  UsedQuota: {_accountInfo.UsedQuota}");
        responseDetails.AppendLine($"  HasUnlimitedPhotos: {_accountInfo.HasUnlimitedPhotos}");
        responseDetails.AppendLine($"  IsNearQuota: {_accountInfo.IsNearQuota}");
        responseDetails.AppendLine($"  IsOverQuota: {_accountInfo.IsOverQuota}");
        // Each usage line tolerates any missing level in the chain and prints blanks instead of
        // throwing.
        responseDetails.AppendLine(
            $"  UsageByTypesInfo.UsageByPhotos billable: {_accountInfo.UsageByTypesInfo?.UsageByPhotos?.billable?.bytes}  total: {_accountInfo.UsageByTypesInfo?.UsageByPhotos?.total?.bytes}");
        responseDetails.AppendLine(
            $"  UsageByTypesInfo.UsageByVideos billable: {_accountInfo.UsageByTypesInfo?.UsageByVideos?.billable?.bytes}  total: {_accountInfo.UsageByTypesInfo?.UsageByVideos?.total?.bytes}");
        responseDetails.AppendLine(
            $"  UsageByTypesInfo.UsageByDocuments billable: {_accountInfo.UsageByTypesInfo?.UsageByDocuments?.billable?.bytes}  total: {_accountInfo.UsageByTypesInfo?.UsageByDocuments?.total?.bytes}");
        responseDetails.AppendLine(
            $"  UsageByTypesInfo.UsageByOthers billable: {_accountInfo.UsageByTypesInfo?.UsageByOthers?.billable?.bytes}  total: {_accountInfo.UsageByTypesInfo?.UsageByOthers?.total?.bytes}");

        // Error carries the crash enum's name and ErrorDetails the assembled text; the URL and
        // method come from the response's own request message.
        return new AmazonHttpResponse()
        {
            AmazonRequestId = response.Headers?.GetValue("x-amzn-RequestId"),
            RequestUrl = response.RequestMessage?.RequestUri?.ToString(),
            RequestMethod = response.RequestMessage?.Method?.ToString(),
            StatusCode = response.StatusCode,
            Error = crash.ToString(),
            ErrorType = "unknown",
            ErrorDetails = responseDetails.ToString()
        };
    }

    /// <summary>
    /// Returns null when either side is missing. A 302 is checked first, so a 302 to an upload POST
    /// is classified as a redirect and not as forbidden.
    /// </summary>
    [CanBeNull]
    private static HealthMetrics.Crash? GetCrashType(HttpRequestMessage request, HttpResponseMessage response, string responseContent)
    {
        if (request == null || response == null)
        {
            return null;
        }
        if (response.StatusCode == HttpStatusCode.Found)
        {
            return HealthMetrics.Crash.UnknownRedirect;
        }
        if (request.Method == HttpMethod.Post 
            && (request.RequestUri?.AbsolutePath.Contains("/upload") ?? false)
            && response.StatusCode == HttpStatusCode.Forbidden)
        {
            // The metric needs a non-blank error code, but the forbidden crash type is returned
            // either way.
            var errorCode = TryReadErrorCodeFromJson(responseContent);
            if (!string.IsNullOrWhiteSpace(errorCode))
            {
                AddPostNodeExceptionMetric(errorCode);
            }
            return HealthMetrics.Crash.UnknownPostNodeForbidden;
        }

        // For a nullable enum, default is null, meaning no crash log.
        return default;
    }

    /// <summary>
    /// Returns "" for blank content, JSON that fails to parse, or a missing key; the key matches
    /// case-insensitively, e.g. {"ErrorCode":"X"} gives "X".
    /// </summary>
    private static string TryReadErrorCodeFromJson(string content)
    {
        if (string.IsNullOrWhiteSpace(content)) return "";
        try
        {
            var jobj = JObject.Parse(content);
            if (jobj.TryGetValue("errorCode", StringComparison.OrdinalIgnoreCase, out var jtoken))
            {
                return jtoken.Value<string>();
            }
        }
        catch (JsonException)
        {
            // do nothing
        }
        return "";
    }

    /// <summary>
    /// Records one occurrence with the error code as the Name dimension, so counts can be split per
    /// server error code.
    /// </summary>
    private static void AddPostNodeExceptionMetric(string errorCode)
    {
        if (string.IsNullOrWhiteSpace(errorCode)) return;
        App.AddHealthMetricWithDimensions(HealthMetrics.PostNodeExceptions.HttpRequestException, 1, new Dictionary<Enum, object>()
            {
                { Pivots.Info.Name, errorCode }
            });
    }
}
