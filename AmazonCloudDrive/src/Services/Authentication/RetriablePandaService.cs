/*
 * Wraps a PandaService so that every authentication call shown here goes through the inherited
 * Retriable helper instead of reaching the inner service directly. The overrides supply the policy
 * hooks that helper relies on. They decide which failed responses and exceptions get a backoff,
 * build a synthetic response when retries run out, and build one when the network stays
 * unavailable. Retry count, backoff factor and maximum backoff come from IAppSettings, and the
 * network wait timeout comes from the same settings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.Auth.Map.Services;
using Amazon.Auth.Map.Services.Panda;
using Amazon.CloudDrive.Services.CloudDrive;
using Autofac;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Authentication;

/// <summary>
/// Implementation of the generic retry-capable service that is specialized to execute Panda requests with proper backoff semantics.
/// </summary>
public class RetriablePandaService : RetriableService<IPandaHttpResponse>, IPandaService
{
    /// <summary>
    /// Inclusive bounds of the status range treated as server-side errors, so both 500 and 599
    /// count.
    /// </summary>
    private const int ServerSideErrorStatusCode = 500;
    private const int ServerSideErrorStatusCodeEnd = 599;
    
    /// <summary>
    /// Inner service that performs the real requests; every public call here forwards to it only
    /// from inside a Retriable delegate.
    /// </summary>
    private readonly PandaService       _base;
    /// <summary>
    /// Used only by GetNetworkErrorIfOneOccurs to wait for connectivity.
    /// </summary>
    private readonly INetworkDetector   _network;
    private readonly IAppSettings       _appSettings;

    /// <summary>
    /// The three retry settings go to the base class as delegates rather than values, so each
    /// setting is read when the base invokes its delegate, not once at construction.
    /// </summary>
    public RetriablePandaService(PandaService @base, INetworkDetector network, IAppSettings appSettings, IAppStatus appStatus, Serilog.ILogger logger)
        : base(logger, appStatus, appSettings, () => appSettings.PandaServiceRetries, () => appSettings.PandaServiceBackOffFactor, () => appSettings.PandaServiceMaxBackOffInSeconds)
    {
        // Each dependency is null-checked here, so a missing registration fails at construction
        // rather than on the first request.
        _base = @base ?? throw new ArgumentNullException(nameof(@base));
        _network = network ?? throw new ArgumentNullException(nameof(network));
        _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
    }
    
    /// <inheritdoc />
    public override bool ExceptionShouldBeBackedOff(Exception? e)
    {
        // The parameter is declared nullable, but a null still throws ArgumentNullException
        // instead of returning false.
        ArgumentNullException.ThrowIfNull(e, nameof(e));

        // A PandaHttpResponseException is passed to ResponseShouldBeBackedOff as the response
        // itself, so it is judged by the same status-code rules as a returned response.
        if (e is PandaHttpResponseException pandaEx)
        {
            return this.ResponseShouldBeBackedOff(pandaEx);
        }
        
        // Any other exception type falls back to the base class policy.
        return base.ExceptionShouldBeBackedOff(e);
    }

    /// <inheritdoc />
    public override T GetMaxRetriesExceededResponse<T>(int retries)
    {
        // Builds a failure response of whatever response type the caller expects, so code awaiting
        // a typed result still receives an object instead of an exception.
        var result = new T();

        // The numeric status is cast straight to HttpStatusCode; the enum has no named member for
        // it, so callers must compare the number.
        result.StatusCode = (HttpStatusCode)700;
        result.Error = "Max Retries Exceeded";
        result.ErrorType = "MAX_RETRIES_EXCEEDED";
        // With retries = 3 the details read "Retried 3 times and failed each time."
        result.ErrorDetails = $"Retried {retries} times and failed each time.";

        return result
               ?? throw new InvalidOperationException("[NullGuard] Return value of method 'T Amazon.CloudDrive.Services.Authentication.RetriablePandaService::GetMaxRetriesExceededResponse(System.Int32)' is null.");
    }

    /// <inheritdoc />
    [CanBeNull]
    public override async Task<T> GetNetworkErrorIfOneOccurs<T>()
    {
        // The timeout is taken from settings on every call, so a changed setting applies to the
        // next check; a value of 30 means waiting up to 30 seconds.
        var timeout = TimeSpan.FromSeconds(_appSettings.PandaNetworkTimeoutInSeconds);
        // Awaits until the detector reports connectivity or the timeout elapses; only IsAvailable
        // on the result is examined.
        var result  = await _network.WaitUntilNetworkIsAvailable(timeout);

        // When the network never became available, a synthetic error response is returned in place
        // of a real request result.
        if (!result.IsAvailable)
        {
            var error = new T();

            error.StatusCode = (HttpStatusCode)700;
            error.Error = "Network Not Available";
            error.ErrorType = "NETWORK_TIMEOUT";
            // The local time of the check goes into the details, so the message differs on each
            // failure.
            error.ErrorDetails = $"Network was not available when check at {DateTimeOffset.Now}.";

            return error;
        }

        // Returns default, which is null for reference types, to mean no network error; callers
        // must treat null as the go-ahead to proceed.
        return default;
    }

    /// <inheritdoc />
    public override bool ResponseShouldBeBackedOff<T>(T response)
    {
        // A null response throws rather than being treated as "do not back off".
        ArgumentNullException.ThrowIfNull(response, nameof(response));
        
        // Success codes never trigger a backoff, even if they fall in a range tested below.
        if (response.IsSuccessStatusCode)
        {
            return false;
        }

        var statusCode = response.StatusCode;

        // Because && binds tighter than ||, the 500–599 check is one term. A 503 returns true, and
        // so does 429. A 404 matches nothing and returns false, so it is handed back without a
        // backoff.
        return statusCode == HttpStatusCode.TooManyRequests
               || statusCode == (HttpStatusCode)708
               || statusCode == HttpStatusCode.RequestTimeout
               || statusCode == ErrorCode.NetworkError
               || statusCode == (HttpStatusCode)701
               || (int)statusCode >= ServerSideErrorStatusCode && (int)statusCode <= ServerSideErrorStatusCodeEnd;
    }

    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    public override Exception ConvertResponseToException<T>(T response)
    {
        ArgumentNullException.ThrowIfNull(response, nameof(response));
        
        // Wraps the failed response in a PandaHttpResponseException; ExceptionShouldBeBackedOff
        // recognises that type and routes it back through the status-code rules.
        return new PandaHttpResponseException(response)
               ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Exception Amazon.CloudDrive.Services.Authentication.RetriablePandaService::ConvertResponseToException(T)' is null.");
    }

    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    public Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(string email, string password)
    {
        // Arguments are checked before Retriable is entered, so a null argument throws immediately
        // and is never retried.
        ArgumentNullException.ThrowIfNull(email, nameof(email));
        ArgumentNullException.ThrowIfNull(password, nameof(password));
        
        // Retriable receives a delegate rather than an already-started task, so the request to the
        // inner service starts only when Retriable invokes it.
        return Retriable(() => _base.RegisterDeviceAsync(email, password))
               ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.Auth.Map.Services.Panda.PandaRegisterDeviceResponse> Amazon.CloudDrive.Services.Authentication.RetriablePandaService::RegisterDeviceAsync(System.String,System.String)' is null.");
    }

    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    public Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(AmazonAccessToken accessToken)
    {
        ArgumentNullException.ThrowIfNull(accessToken, nameof(accessToken));
        
        return Retriable(() => _base.RegisterDeviceAsync(accessToken))
               ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.Auth.Map.Services.Panda.PandaRegisterDeviceResponse> Amazon.CloudDrive.Services.Authentication.RetriablePandaService::RegisterDeviceAsync(Amazon.Auth.Map.AmazonAccessToken)' is null.");
    }

    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    public Task<PandaDeregisterDeviceResponse> DeregisterDeviceAsync(AmazonAccessToken accessToken)
    {
        ArgumentNullException.ThrowIfNull(accessToken, nameof(accessToken));
        
        return Retriable(() => _base.DeregisterDeviceAsync(accessToken))
               ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.Auth.Map.Services.Panda.PandaDeregisterDeviceResponse> Amazon.CloudDrive.Services.Authentication.RetriablePandaService::DeregisterDeviceAsync(Amazon.Auth.Map.AmazonAccessToken)' is null.");
    }

    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    public Task<PandaRefreshAccessTokenResponse> RefreshAccessTokenAsync(AmazonRefreshToken refreshToken)
    {
        ArgumentNullException.ThrowIfNull(refreshToken, nameof(refreshToken));
        
        return Retriable(() => _base.RefreshAccessTokenAsync(refreshToken))
               ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.Auth.Map.Services.Panda.PandaRefreshAccessTokenResponse> Amazon.CloudDrive.Services.Authentication.RetriablePandaService::RefreshAccessTokenAsync(Amazon.Auth.Map.AmazonRefreshToken)' is null.");
    }

    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    public Task<PandaWebsiteCookiesResponse> GetAuthCookiesAsync(AmazonRefreshToken refreshToken)
    {
        ArgumentNullException.ThrowIfNull(refreshToken, nameof(refreshToken));
        
        return Retriable(() => _base.GetAuthCookiesAsync(refreshToken))
               ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.Auth.Map.Services.Panda.PandaWebsiteCookiesResponse> Amazon.CloudDrive.Services.Authentication.RetriablePandaService::GetAuthCookiesAsync(Amazon.Auth.Map.AmazonRefreshToken)' is null.");
    }

    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    public Task<PandaGetUserProfileResponse> GetUserProfileAsync(AmazonAccessToken accessToken)
    {
        ArgumentNullException.ThrowIfNull(accessToken, nameof(accessToken));
        
        return Retriable(() => _base.GetUserProfileAsync(accessToken))
               ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.Auth.Map.Services.Panda.PandaGetUserProfileResponse> Amazon.CloudDrive.Services.Authentication.RetriablePandaService::GetUserProfileAsync(Amazon.Auth.Map.AmazonAccessToken)' is null.");
    }

    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    public Task<PandaRefreshAccessTokenResponse> GetScopedAccessTokenAsync(AmazonRefreshToken refreshToken, string clientId, string[] scopes = null)
    {
        ArgumentNullException.ThrowIfNull(refreshToken, nameof(refreshToken));
        ArgumentNullException.ThrowIfNull(clientId, nameof(clientId));
        
        // Only refreshToken and clientId are null-checked; scopes may be null and is forwarded to
        // the inner service as is.
        return Retriable(() => _base.GetScopedAccessTokenAsync(refreshToken, clientId, scopes))
               ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.Auth.Map.Services.Panda.PandaRefreshAccessTokenResponse> Amazon.CloudDrive.Services.Authentication.RetriablePandaService::GetScopedAccessTokenAsync(Amazon.Auth.Map.AmazonRefreshToken,System.String,System.String[])' is null.");
    }

    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    public Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(CodePair codepair)
    {
        ArgumentNullException.ThrowIfNull(codepair, nameof(codepair));
        
        return Retriable(() => _base.RegisterDeviceAsync(codepair))
               ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.Auth.Map.Services.Panda.PandaRegisterDeviceResponse> Amazon.CloudDrive.Services.Authentication.RetriablePandaService::RegisterDeviceAsync(Amazon.Auth.Map.Services.Panda.CodePair)' is null.");
    }

    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    public Task<PandaCreateCodePairResponse> CreateCodePairAsync(string codeLength, string codeDuration)
    {
        ArgumentNullException.ThrowIfNull(codeLength, nameof(codeLength));
        // Both arguments are strings here and are passed through unparsed; only null is rejected.
        ArgumentNullException.ThrowIfNull(codeDuration, nameof(codeDuration));
        
        return Retriable(() => _base.CreateCodePairAsync(codeLength, codeDuration))
               ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.Auth.Map.Services.Panda.PandaCreateCodePairResponse> Amazon.CloudDrive.Services.Authentication.RetriablePandaService::CreateCodePairAsync(System.String,System.String)' is null.");
    }

    /// <inheritdoc />
    public Task<PandaRegisterDeviceResponse> RegisterWithAuthorizationToken(string clientId, string codeVerifier, string authorizationCode)
    {
        ArgumentNullException.ThrowIfNull(clientId, nameof(clientId));
        ArgumentNullException.ThrowIfNull(codeVerifier, nameof(codeVerifier));
        ArgumentNullException.ThrowIfNull(authorizationCode, nameof(authorizationCode));
        
        // Same forwarding pattern as the other calls: all three strings must be non-null before
        // the retried delegate is built.
        return Retriable(() => _base.RegisterWithAuthorizationToken(clientId, codeVerifier, authorizationCode))
               ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.Auth.Map.Services.Panda.PandaRegisterDeviceResponse> Amazon.CloudDrive.Services.Authentication.RetriablePandaService::RegisterWithAuthorizationToken(System.String,System.String,System.String)' is null.");
    }
}
