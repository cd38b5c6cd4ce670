// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): a plain sign-in: renews with the stored refresh token, else asks the app to show the sign-in page
// and trades the code it returns for tokens (IPandaService, which goes to the local server).
using System;
using System.Net;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map.Services.Panda;

namespace Amazon.Auth.Map
{
    public class AuthService : IAuthService
    {
        private readonly ITokenProvider _tokenProvider;
        private readonly IPandaService _pandaService;
        private readonly IInvalidRefreshTokenHandler _invalidRefreshTokenHandler;
        private readonly ILogger _logger;
        private readonly Subject<ShowAuthPortalEventArgs> _showingAuthPortal = new Subject<ShowAuthPortalEventArgs>();
        private readonly SemaphoreSlim _renewLock = new SemaphoreSlim(1, 1);
        // The last token handed out: the app may delete the stored tokens before it signs out.
        private AmazonAccessToken _lastAccessToken = new AmazonAccessToken();

        public AuthService(ITokenProvider tokenProvider, IPandaService pandaService, IInvalidRefreshTokenHandler invalidRefreshTokenHandler, ILogger logger)
        {
            _tokenProvider = tokenProvider;
            _pandaService = pandaService;
            _invalidRefreshTokenHandler = invalidRefreshTokenHandler;
            _logger = logger;
        }

        public IObservable<ShowAuthPortalEventArgs> ShowingAuthPortal => _showingAuthPortal;

        public async Task<AmazonAccessToken> GetAccessTokenAsync()
        {
            var token = _tokenProvider.GetAccessToken();
            if (token.HasValue && !token.IsExpired)
            {
                _logger.WritePmetMetric("UseExistingAccessToken", 1);
                return _lastAccessToken = token;
            }

            return await RenewAccessTokenAsync().ConfigureAwait(false);
        }

        public async Task<AmazonAccessToken> RenewAccessTokenAsync()
        {
            await _renewLock.WaitAsync().ConfigureAwait(false);
            try
            {
                var refreshToken = _tokenProvider.GetRefreshToken();
                if (refreshToken.HasValue)
                {
                    var refreshed = await _pandaService.RefreshAccessTokenAsync(refreshToken).ConfigureAwait(false);
                    if (refreshed.IsSuccessStatusCode)
                        return Store(refreshed, refreshToken.Value);

                    _logger.WriteLog($"Refreshing the access token failed: {(int)refreshed.StatusCode} {refreshed.ErrorType}");
                    if (refreshed.StatusCode == HttpStatusCode.BadRequest || refreshed.StatusCode == HttpStatusCode.Unauthorized)
                        await _invalidRefreshTokenHandler.Handle().ConfigureAwait(false);
                    return new AmazonAccessToken();
                }

                // Nobody to show the sign-in page: stay signed out.
                if (!_showingAuthPortal.HasObservers)
                    return new AmazonAccessToken();

                var args = new ShowAuthPortalEventArgs();
                _showingAuthPortal.OnNext(args);
                var portal = await args.Result.ConfigureAwait(false);
                if (portal == null)
                    return new AmazonAccessToken();

                var registered = await _pandaService.RegisterWithAuthorizationToken(portal.ClientId, portal.CodeVerifier, portal.AuthorizationCode).ConfigureAwait(false);
                if (!registered.IsSuccessStatusCode)
                {
                    _logger.WriteLog($"Sign-in failed: {(int)registered.StatusCode} {registered.ErrorType}");
                    return new AmazonAccessToken();
                }

                _logger.WritePmetMetric("SignInSuccess", 1);
                return Store(registered, registered.refresh_token);
            }
            finally
            {
                _renewLock.Release();
            }
        }

        public async Task SignOutAsync()
        {
            var token = _tokenProvider.GetAccessToken();
            if (!token.HasValue)
                token = _lastAccessToken;
            if (token.HasValue)
                await _pandaService.DeregisterDeviceAsync(token).ConfigureAwait(false);
            _tokenProvider.RemoveStoredTokens();
        }

        private AmazonAccessToken Store(PandaTokenResponse response, string refreshToken)
        {
            var accessToken = new AmazonAccessToken(response.access_token, DateTimeOffset.Now.AddSeconds(response.expires_in));
            _tokenProvider.StoreTokens(accessToken, new AmazonRefreshToken(response.refresh_token ?? refreshToken));
            return _lastAccessToken = accessToken;
        }
    }
}
